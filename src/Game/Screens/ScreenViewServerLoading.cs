/*
 * Screen view with no members of its own beyond what ScreenView supplies.
 */
using Framework.GUI;

namespace Game.Screens
{
    public class ScreenViewServerLoading : ScreenView
    {
    }
}
