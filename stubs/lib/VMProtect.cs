// Stand-in for the VMProtect SDK: the protector is not rebuilt, so DecryptString gives back its argument.
namespace VMProtect
{
    public static class SDK
    {
        public static string DecryptString(string value) => value;
    }
}
