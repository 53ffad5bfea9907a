namespace NetumModule
{
    public static class DebugHelper
    {
    }
}
