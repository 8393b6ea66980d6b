/*
 * Accepts a picture URL through Setup; the method body performs no work.
 */
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class LoadAvatarImageBehaviour : MonoBehaviour
{
	public void Setup(string pictureUrl)
	{
	}
}
