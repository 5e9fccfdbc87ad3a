using UnityEngine;

/// <summary>
/// Controller of the Loading scene; LoadingComponent starts its steps once this exists. The
/// scene's downloader (tag "Downloader") shows the progress.
/// </summary>
public class LoadingSceneController : MonoBehaviour
{
}
