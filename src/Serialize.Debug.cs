/*
 * Disposable marker holding a serializer, name and start position; the static Indent counts open
 * markers, rising on creation and falling on Dispose.
 */
using System;

public struct SerializerDebug : IDisposable
{
	public static int Indent = 0;

	public readonly string Name;
	public readonly Serializer Serializer;
	public readonly long Position;

	public SerializerDebug(Serializer serializer, string name)
	{
		Position = serializer.Position;
		Serializer = serializer;
		Name = name;
		Indent++;
	}

	public void Dispose()
	{
		Indent--;
	}
}
