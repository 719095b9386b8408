// Test helper: the PresentationFramework types that the program's classes name in their signatures, for Mono.
namespace System.Windows.Controls
{
    public class Control { }
}
