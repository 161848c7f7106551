/*
 * Base for screens: Show switches input to the UI map and Hide switches it back to Player, each
 * optionally playing a click.
 */
using UnityEngine;

public class UI_Screen_Base : MonoBehaviour
{
    public virtual void Show(bool clickSound = false)
    {
        if (clickSound) AudioManager2.PlayClick();
        Player.CurrentInputType = InputType.UI;
    }

    public virtual void Hide(bool clickSound = false)
    {
        if (clickSound) AudioManager2.PlayClick();
        Player.CurrentInputType = InputType.Player;
    }
}
