/*
 * Sealed subclass with no members; it inherits all composer behaviour unchanged.
 */
namespace Assets.Scripts.Thumbnail
{
	public sealed class ThumbnailComposer : As3DViewerThumbnailComposer
	{
	}
}
