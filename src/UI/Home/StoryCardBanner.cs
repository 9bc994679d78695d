/*
 * Fills a story card banner. It sets the completed, cleared and selected tags, the card level, a
 * date range for time-limited cards, and the group's clear progress, then loads the banner sprite
 * asynchronously. Setup runs this as a coroutine on the banner itself, while CoSetup lets a caller
 * yield until the sprite is assigned. SetClickedEvent adds a Button to the banner image on its
 * first call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class StoryCardBanner : MonoBehaviour
	{
		public GameObject selectedTag;

		public GameObject clearedTag;

		public GameObject completedTag;

		public GameObject levelTag;

		public GameObject[] durationTag;

		public Image bannerImage;

		public TextMeshProUGUI levelText;

		public TextMeshProUGUI durationText;

		public TextMeshProUGUI progressText;

		private StoryCardInfo card;

		private bool withSelectedTag;

		private Button eventButton;

		public void Setup(StoryCardInfo card, bool withSelectedTag)
		{
			StartCoroutine(setup(card, withSelectedTag));
		}

		public IEnumerator CoSetup(StoryCardInfo card, bool withSelectedTag)
		{
			yield return setup(card, withSelectedTag);
		}

		private IEnumerator setup(StoryCardInfo card, bool withSelectedTag)
		{
			this.card = card;
			this.withSelectedTag = withSelectedTag;
			bool completed = card.IsCompleted;
			bool cleared = card.IsCleared;

			SetCompleteTag(completed);
			// The cleared tag is hidden once the card is completed, so the two never show
			// together.
			SetClearTag(cleared && !completed);
			SetSelectedTag();

			levelText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("StoryCardLevel"), card.CardLevel);
			// The level tag starts hidden; callers can show it through SetLevelTag.
			SetLevelTag(false);

			// Permanent and bingo cards have no period, so every duration tag is hidden.
			if (card.IsPermanent || card.IsBingo)
			{
				for (int i = 0; i < durationTag.Length; i++)
				{
					durationTag[i].SetActive(false);
				}
			}
			else
			{
				for (int i = 0; i < durationTag.Length; i++)
				{
					durationTag[i].SetActive(true);
				}

				// Start and end times are seconds counted from AppClient.BaseUnixTime.
				var StartDateTime = AppClient.BaseUnixTime + TimeSpan.FromSeconds(card.StartTime);
				var EndDateTime = AppClient.BaseUnixTime + TimeSpan.FromSeconds(card.EndTime);
				var format = ResourceManager.TextDatabase.GetCommonText("StoryCardDateFormat");
				durationText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("StoryCardDateRange"), StartDateTime.ToString(format), EndDateTime.ToString(format));
			}

			SetCardIndex(card);

			var res = card.LoadBannerSprite();

			yield return new WaitUntil(() => res.IsDone);
			bannerImage.sprite = res.GetAsset<Sprite>();
		}

		public void SetSelectedTag()
		{
			if (withSelectedTag)
			{
				var currentCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
				if (currentCard != null)
				{
					// A banner counts as selected when its group matches the current card's group,
					// even if it is a different card.
					selectedTag.SetActive(card.GroupId == currentCard.GroupId);
				}
				else
				{
					selectedTag.SetActive(false);
				}
			}

			else
			{
				selectedTag.SetActive(false);
			}
		}

		public void SetLevelTag(bool active)
		{
			levelTag.SetActive(active);
		}

		public void SetClearTag(bool active)
		{
			clearedTag.SetActive(active);
		}

		public void SetCompleteTag(bool active)
		{
			completedTag.SetActive(active);
		}

		public void SetCardIndex(StoryCardInfo card)
		{
			var cards = ResourceManager.StoryCardDatabase.GetCardAllByGroupId(card.GroupId);
			int total = cards.Length;
			// Progress counts the cards in the group with card_clear set; e.g. 2 cleared out of 5
			// passes 2 and 5 to the format.
			var clears = Array.FindAll(cards, c => c.progress.card_clear);
			int progress = Math.Min(clears.Length, total);
			progressText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("StoryCardProgress"), progress, total);
		}

		public void SetClickedEvent(Action<StoryCardInfo> onClicked)
		{
			// Only the first call attaches a listener; later handlers are ignored.
			if (eventButton == null)
			{
				eventButton = bannerImage.gameObject.AddComponent<Button>();
				// The listener reads the card field at click time, so it passes whichever card the
				// last setup stored.
				eventButton.onClick.AddListener(() => onClicked(card));
			}
		}
	}
}
