/// <summary>
/// Expected download sizes in megabytes, shown next to SimpleZipDownloader's progress bar.
/// </summary>
enum AssetBundlesSizes
{
	StandartQuality = 30,
	HighQuality = 80,
	Map = 20
}
