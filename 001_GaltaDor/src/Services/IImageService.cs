/*
 * Takes image bytes and a target width and height, and returns resized bytes.
 */
namespace GaltaDor.Services
{
    public interface IImageService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
