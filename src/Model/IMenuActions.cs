/*
 * Lists the menu actions, and an interface that supplies the available actions and the display
 * text for each one.
 */
namespace DrateVex.Model
{
    public enum MenuAction
    {
        CompleteLine,
        Completeorder,
        ResetLinePickings,
        ResetOrderPickings,
        RefreshOrder,
        Submit,
        ExitPicking,
        None,
        ChangeLocation
    }

    public interface IMenuActions
    {
        MenuAction[] GetMenuActions();
        string GetMenuActionText(MenuAction index);
    }
}
