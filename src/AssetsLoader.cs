using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Gives sprites from the asset bundles that SimpleZipDownloader unzips into persistentDataPath:
/// one bundle per character in CharAssetBundles ("char{index}") and the map in MapAssetBundle.
/// </summary>
public class AssetsLoader : Singleton<AssetsLoader>
{
    private const string CharactersFolder = "CharAssetBundles";
    private const string MapFolder = "MapAssetBundle";
    private const string MapBundle = "map";
    private static readonly string[] MapParts = { "left", "right" };

    private readonly Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();
    private Sprite[] _map;

    /// <summary>
    /// Runs synchronously; the bundle stays loaded until UnloadCharacters.
    /// </summary>
    public Sprite LoadAsset(string bundle, string asset)
    {
        AssetBundle assetBundle;
        if (!_bundles.TryGetValue(bundle, out assetBundle))
        {
            assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.persistentDataPath, CharactersFolder, bundle));
            _bundles[bundle] = assetBundle;
        }
        return assetBundle.LoadAsset<Sprite>(asset);
    }

    /// <summary>
    /// Unloads every character bundle except those of the characters to keep.
    /// </summary>
    public void UnloadCharacters(Character[] keep = null)
    {
        var keptBundles = new List<string>();
        if (keep != null)
        {
            foreach (var character in keep)
            {
                keptBundles.Add("char" + (int) character);
            }
        }

        foreach (var name in new List<string>(_bundles.Keys))
        {
            if (!keptBundles.Contains(name))
            {
                _bundles[name].Unload(false);
                _bundles.Remove(name);
            }
        }
    }

    /// <summary>
    /// Loads both map halves once; later calls keep them.
    /// </summary>
    public void LoadMap()
    {
        if (_map != null)
        {
            return;
        }

        var bundle = AssetBundle.LoadFromFile(Path.Combine(Application.persistentDataPath, MapFolder, MapBundle));
        _map = new Sprite[MapParts.Length];
        for (var i = 0; i < MapParts.Length; i++)
        {
            _map[i] = bundle.LoadAsset<Sprite>(MapParts[i]);
        }
        bundle.Unload(false);
    }

    /// <summary>
    /// Index 0 is the left half of the map and 1 the right half.
    /// </summary>
    public Sprite[] GetMap()
    {
        return _map;
    }
}
