/*
 * Inherits the HandyControl language markup extension unchanged, exposing it under this namespace.
 */
namespace ScanToolkit.Extension
{
    public class LangExtension : HandyControl.Tools.Extension.LangExtension
    {
    }
}
