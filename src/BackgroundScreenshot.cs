/*
 * Renders a camera once into a fresh screen-sized RenderTexture and keeps it as a static texture.
 * Each capture releases and destroys the previous one, restores the previously active render
 * texture and clears the camera's target.
 */
using UnityEngine;

public static class BackgroundScreenshot
{
	private static RenderTexture _texture;

    public static Texture TheTexture
    {
        get { return _texture; }
    }

    public static void Capture(Camera camera)
	{
		var previousTexture = RenderTexture.active;
		if (_texture != null)
		{
			_texture.Release();
			Object.Destroy(_texture);
		}
		var tex = _texture = new RenderTexture(Screen.width, Screen.height, 0);
		camera.targetTexture = tex;
		RenderTexture.active = tex;

		camera.Render();

		RenderTexture.active = previousTexture;
		camera.targetTexture = null;
	}
}
