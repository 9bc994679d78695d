/*
 * Tutorial message popup. ShowMenu activates it with the text and hides any image. SetImage shows
 * an image only for a non-null sprite. Close, also hooked to the close button in Start, plays the
 * close sound and deactivates the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
	/// <summary>Tutorial message window; closes when tapped.</summary>
	public class TutorialPopup : MonoBehaviour
	{
		public GameObject TextRoot;
		public TextMeshProUGUI text;
		public Image image;
		public GameObject blackBG;
		public Button closeButton;

		public bool IsShowing { get; private set; }

		private void Start()
		{
			if (closeButton != null)
			{
				closeButton.onClick.AddListener(Close);
			}
		}

		public void ShowMenu(string message)
		{
			gameObject.SetActive(true);
			if (text != null)
			{
				text.text = message;
			}
			if (image != null)
			{
				// Clears an image left from an earlier message; call SetImage after ShowMenu to
				// show one.
				image.gameObject.SetActive(false);
			}
			IsShowing = true;
		}

		public void ShowBlackBG(bool show)
		{
			if (blackBG != null)
			{
				blackBG.SetActive(show);
			}
		}

		public void SetImage(Sprite sprite)
		{
			if (image != null)
			{
				image.sprite = sprite;
				image.gameObject.SetActive(sprite != null);
			}
		}

		public void SetTextWindowLocalPos(Vector3 pos)
		{
			if (TextRoot != null)
			{
				TextRoot.transform.localPosition = pos;
			}
		}

		public void Close()
		{
			// A second tap or call while hidden plays no second sound.
			if (!IsShowing)
			{
				return;
			}
			EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0060_Close);
			IsShowing = false;
			gameObject.SetActive(false);
		}
	}
}
