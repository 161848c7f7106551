/*
 * A full-screen map that closes when the Map key is released; each time it is enabled it places
 * the player marker from the fractional map coordinates the mini navigator gives for the player's
 * position.
 */
using UnityEngine;

public class UI_BigMap : UI_Screen_Base
{
    [SerializeField] UI_MiniNavigator miniNavigator;
    [SerializeField] RectTransform map, playerMark;
    KeyInputAction closeAct;
    public override void Show(bool clickSound = false)
    {
        base.Show(clickSound);
        gameObject.SetActive(true);
    }
    public override void Hide(bool clickSound = false)
    {
        base.Hide(clickSound);
        gameObject.SetActive(false);
    }


    private void OnEnable()
    {
        var percentPos = miniNavigator.PercentCoords(Player.Instance.transform.position);

        var mapRect = map.rect;
        var scaleV = map.transform.localScale;

        var xSize = mapRect.width * scaleV.x;
        var ySize = mapRect.height * scaleV.y;

        var vPos = new Vector3();
        // Fractions are measured from the map's center. For example, x fraction 0.75 on a map 400
        // wide at scale 1 gives (0.75 − 0.5) × 400 = 100 units right of center.
        vPos.x = (percentPos.x - 0.5f) * xSize;
        vPos.y = (percentPos.y - 0.5f) * ySize;
        vPos.z = 0;

        playerMark.localPosition = vPos;
    }

    void Start()
    {
        closeAct = new KeyInputAction("Map", InputType.UI);
    }

    void Update()
    {
        if (closeAct.Check() == KeyInputResult.Up)
        {
            Hide();
            AudioManager2.main.PlayAudio("map-close", AudioType.UI);
            return;
        }
    }
}
