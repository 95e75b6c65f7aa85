/// <summary>
/// Marks entities the player may drag.
/// </summary>
public interface IEntityDraggable
{
}
