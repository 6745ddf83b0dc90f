// Stand-in for the maker's Brimerix.Input library (the remote-cursor analysis beside the program's
// own input forwarding). The program only registers these and resolves CursorAnalyzerProxy; it
// calls none of their members, so they stand here with nothing more than a constructor.
namespace Brimerix.Input
{
    public class MouseMoveModifier
    {
    }

    public class CursorAnalyzerProxy
    {
    }

    public class RemoteCursorPositionAnalyzer
    {
    }

    public class CursorAutoExiter
    {
    }

    public class RemoteCursorPlane
    {
    }

    public interface IMouseTransitioner
    {
    }

    public class MouseTransitioner : IMouseTransitioner
    {
    }
}
