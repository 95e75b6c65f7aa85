// Stand-in for Unity's social platform interfaces (UnityEngine.SocialPlatforms): the user types a sign-in platform hands out.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
	}
}
