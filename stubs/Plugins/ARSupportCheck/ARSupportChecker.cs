// Stand-in for the ARSupportCheck plug-in, written from the project's callers: there is no AR device
// here, so AR is never supported.
namespace ARSupportCheck
{
    public static class ARSupportChecker
    {
        public static bool IsSupported() => false;
    }
}
