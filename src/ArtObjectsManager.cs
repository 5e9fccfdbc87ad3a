/*
 * Positions drop particle effects so their local x follows the screen's width-to-height ratio. The
 * x is interpolated from the start x at 4:3 to the end x at 3:1, y comes from a preset and z is
 * kept. The blue drop is also tinted dark blue, on its own particle system and on its first
 * child's.
 */
using UnityEngine;

public struct DropPositions
{
    public float dropStartXSpawnPosition;
    public float dropEndXSpawnPosition;
    public float dropYSpawnPosition;

    public DropPositions(float xs, float xe, float y)
    {
        dropStartXSpawnPosition = xs;
        dropEndXSpawnPosition = xe;
        dropYSpawnPosition = y;
    }
}

public class ArtObjectsManager : MonoBehaviour
{
    static DropPositions redDropPositions = new DropPositions(11f, 25f, -305f);
    static DropPositions blueDropPositions = new DropPositions(-188f, -423f, -373f);

    static float minimumAspectRatio = 4f / 3f;
    static float maximumAspectRatio = 3f;

    public static void PlaceRedDrop(GameObject redDrop)
    {
        PlaceDrop(redDrop, redDropPositions);
    }

    public static void PlaceBlueDrop(GameObject blueDrop)
    {
        PlaceDrop(blueDrop, blueDropPositions);

        var mainModule = blueDrop.GetComponent<ParticleSystem>().main;
        mainModule.startColor = new Color(0, 0, 0.75f);
        mainModule.duration = 4;

        var childMainModule = blueDrop.transform.GetChild(0).GetComponent<ParticleSystem>().main;
        childMainModule.startColor = new Color(0, 0, 0.75f);
    }

    private static void PlaceDrop(GameObject drop, DropPositions dropPosition)
    {
        var currentAspectRatio = (float)Screen.width / Screen.height;
        // At 16:9 the factor is (1.778 − 1.333) / (3 − 1.333) ≈ 0.267, so the red drop lands at 11
        // + 14 × 0.267 ≈ 14.7. Mathf.Lerp clamps the factor, so narrower screens get the start x
        // and wider ones the end x.
        var lerpFactor = (currentAspectRatio - minimumAspectRatio) / (maximumAspectRatio - minimumAspectRatio);
        drop.transform.localPosition = new Vector3(
            Mathf.Lerp(dropPosition.dropStartXSpawnPosition, dropPosition.dropEndXSpawnPosition, lerpFactor),
            dropPosition.dropYSpawnPosition, drop.transform.localPosition.z);
    }
}
