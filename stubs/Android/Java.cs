// Stand-in for the Android host: the Java base types that Mono.Android binds.
namespace Java.Lang
{
	public class Object
	{
	}

	public interface ICharSequence
	{
		int Length();
	}
}

namespace Android.Util
{
	// Imported by the app, nothing of it used.
	public static class Log
	{
	}
}

namespace Android.Net
{
	// Imported by the app, nothing of it used.
	public class ConnectivityManager : Java.Lang.Object
	{
	}
}
