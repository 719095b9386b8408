// Test helper: the PresentationFramework types that the program's classes name in their signatures, for Mono.
namespace System.Windows.Controls
{
    public class Control { }
}

namespace System.Windows
{
    public enum MessageBoxResult { None }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => MessageBoxResult.None;
    }
}
