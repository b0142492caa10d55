/*
 * Declares three string-returning queries: version number, build number and OS version.
 */
namespace VersionAndBuildNumber.DependencyServices
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
        string GetBuildNumber();
        string GetOSVersion();
    }
}
