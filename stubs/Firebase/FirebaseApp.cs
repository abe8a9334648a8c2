// Stand-in for Firebase (Firebase): the dependency check completes at once with every dependency available.
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
		UnavailableDisabled,
		UnavailableInvalid,
		UnavilableMissing,
		UnavailablePermission,
		UnavailableUpdaterequired,
		UnavailableUpdating,
		UnavailableOther
	}

	public sealed class FirebaseApp
	{
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
