// Stand-in for Google Play Games services (GooglePlayGames): no sign-in is possible here, so nobody is signed in.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		/// <summary>Nobody is signed in, so there is no local user.</summary>
		public ILocalUser localUser
		{
			get { return null; }
		}
	}
}
