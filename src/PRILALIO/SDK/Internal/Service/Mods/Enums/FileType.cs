/*
 * Names the four kinds of mod file: thumbnail, description image, screenshot and content.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Enums;

internal enum FileType
{
    Thumbnail,
    DescriptionImage,
    Screenshot,
    Content
}
