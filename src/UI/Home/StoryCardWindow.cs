/*
 * Shows a horizontally paged window of story cards from one group, with a banner for the shown
 * card, flick and arrow paging, and buttons for back, confirm, group list and tips. The caller
 * runs Open, or ClearMission on the battle-result page. Their shared setup coroutine picks the
 * cards (possibly forcing a StoryCardList choice first), instantiates one StoryCardCard prefab per
 * card, waits for them, and then builds a FlickCtl over them. Update copies the flick offset onto
 * cardParent and refreshes the banner, arrows and challenge sprite when the page changes.
 * cardPageId, storyCard and groupCards are shared by all these paths, and isClosing lets setup
 * stop part-way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UI;
using TMPro;

namespace UI.Home
{
    public class StoryCardWindow : MonoBehaviour
    {
        /// <summary>
        /// Pages are laid out this far apart. The initial card offset is -page × 740, so page 2
        /// starts at x = -1480.
        /// </summary>
        public static float PAGE_WIDTH { get { return 740f; } }

        public Transform bannerRoot;
        public GameObject bannerObj;
        StoryCardBanner banner;
        /// <summary>
        /// The banner's real scale is stored here while the banner is shrunk to zero; setBanner
        /// restores it after CoSetup, so the banner appears only once it is filled in.
        /// </summary>
        Vector3 bannerScale;

        public Transform cardRoot;
        public GameObject cardObj;
        public GameObject cardObjEventEnemy;
        public GameObject cardObjScoreAttack;
        public GameObject cardObjCampaignEnemy;
        public GameObject cardObjBingo;

        public Transform buttonRoot;
        public Button[] button;
        public ButtonEx[] arrowButton;

        public Animator rootAnim;

        public Sprite[] challengeButtonSprite;
        public Image challengeButtonImage;

        public Sprite[] enemycardButtonSprite;

        Transform cardParent;
        /// <summary>
        /// Indexed by position within groupCards, not by creation order. Entries stay null if setup
        /// stops early.
        /// </summary>
        StoryCardCard[] storyCard;
        /// <summary>
        /// Index of the card shown now, into both storyCard and groupCards.
        /// </summary>
        int cardPageId;
        StoryCardInfo[] groupCards;

        public bool IsReady { get; private set; }
        public bool IsOpened { get { return isOpened; } }

        /// <summary>
        /// True when the window opens on the battle-result page. It hides the buttons, blocks back
        /// and selection, hides the arrows, and disables flicking.
        /// </summary>
        public bool IsMissionClear;

        Vector3 cardPos;
        /// <summary>
        /// The page Update last reacted to, so that banner and arrow refreshes run once per page
        /// change.
        /// </summary>
        int prevFlickPage;

        bool isOpened;
        bool isClosing;
        bool isEnableArrow;

        public bool IsListWindow { get { return listWindow != null; } }
        StoryCardList listWindow;

        static StoryCardWindow instance;

        /// <summary>
        /// Set to the id of the last button handled by onClicked, even when that click did nothing.
        /// </summary>
        public static int Result { get; private set; }
        public static FlickCtl FlickCtl { get { return instance != null ? instance.flickCtl : null; } }

        FlickCtl flickCtl;

        /// <summary>
        /// Stays 0 until setup finishes, so setArrowButton hides the forward arrow before then.
        /// </summary>
        int maxpages = 0;

        void Awake()
        {
            instance = this;
            // The mode is fixed at creation from the scene's current page id.
            IsMissionClear = HomeScene.Instance.CurrentId == PageId.BattleResult;
            Result = 0;
        }

        void Start()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.sortingLayerID = 1931806709;
            }

            // backグラ
            if (bannerRoot != null)
            {
                // The banner starts at zero scale and stays invisible until the first SetBanner
                // finishes.
                var obj = Object.Instantiate(bannerObj, bannerRoot, false);
                banner = obj.GetComponent<StoryCardBanner>();
                bannerScale = banner.transform.localScale;
                banner.transform.localScale = Vector3.zero;
                if (IsMissionClear == true)
                {
                    // In mission-clear mode, the banner moves left by the root's own x offset. A
                    // root at x = 200 moves the banner by -200.
                    banner.transform.localPosition += new Vector3(-bannerRoot.transform.localPosition.x, 0f, 0f);
                }
            }

            // button
            if (buttonRoot != null)
            {
                var pos = buttonRoot.localPosition;
                // The button row is raised by the scene's footer offset.
                pos.y += HomeScene.Instance.footer_dfy;
                buttonRoot.localPosition = pos;
            }
            for (int i=0; i<button.Length; ++i)
            {
                // The index is copied so each listener captures its own value; capturing i would
                // give every listener the loop's final value.
                int id = i;
                button[i].onClick.AddListener(() => onClicked(id));
                if (IsMissionClear == true)
                {
                    button[i].gameObject.SetActive(false);
                }
            }

            // arrowButton
            arrowButton[0].onLongPress.AddListener(() => onClickedArrow(0));
            // The arrows react to long press: 0 goes back one page and 1 goes forward one page.
            arrowButton[1].onLongPress.AddListener(() => onClickedArrow(1));
            setArrowButton(false);

            // Mansionのアクティビティ停止
            EngineSingleton<AppClient>.Instance.PauseMansion();

            // Open waits until this is non-null, so setup cannot run before Start has finished.
            cardParent = cardRoot;

            // ハメ込み防止じゃ
            var pos2 = transform.localPosition;
            pos2.z += -20f;
            transform.localPosition = pos2;
        }

        void OnDestroy()
        {
            instance = null;
            EngineSingleton<AppClient>.Instance.ResumeMansion();
        }

        void Update()
        {
            // flickCtl exists only after setup completes, so earlier frames do nothing here.
            bool flag = (flickCtl != null && flickCtl.Update() == true);
            if (flag == true)
            {
                // setup resets cardPos.x to 0, so the card strip's position comes entirely from
                // the flick offset.
                cardParent.localPosition = cardPos + flickCtl.Offset;

                // A page change is acted on only once the target card is ready. Until then
                // prevFlickPage stays unchanged, so the check repeats on later frames.
                if (prevFlickPage != flickCtl.CurrentPage && storyCard[flickCtl.CurrentPage].IsReady == true)
                {
                    prevFlickPage = flickCtl.CurrentPage;
                    SetBanner(storyCard[flickCtl.CurrentPage].StoryCardInfo, false);
                    cardPageId = flickCtl.CurrentPage;
                    setArrowButton(true);

                    challengeButtonImage.sprite = challengeButtonSprite[storyCard[cardPageId].IsPlayable == true ? 0 : 1];

                    HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
                }
                storyCard[flickCtl.CurrentPage].IsMoved = true;
            }
        }

        void onClicked(int id)
        {
            // Clicks are ignored until setup has finished and Open has set isOpened, and also
            // while the window is closing.
            if (IsReady == false || isClosing == true) return;
            if (isOpened == false) return;

            // se holds the sound played at the end; -1 means the chosen branch has already played
            // its own sound.
            int se = (int)SoundId.SE_0010_OK;

            switch (id)
            {
            // 戻る
            case 0:
                // Back does nothing in mission-clear mode. If the group list is open, only the
                // list is closed.
                if (IsMissionClear == false)
                {
                    if (listWindow != null)
                    {
                        // 一覧パネルから抜ける時にチュートリアル挟んじゃダメなの巻
                        listWindow.Close();
                    }
                    else
                    {
                        isClosing = true;
                        HomeScene.Instance.CloseStoryCard(true);
                    }
                }
                break;
            // 決定
            case 1:
                // A card that is not playable only buzzes and leaves the selection unchanged.
                if (storyCard[cardPageId].IsPlayable == false)
                {
                    se = (int)SoundId.SE_0040_Buzzer;
                }
                else {
                    if (IsMissionClear == false)
                    {
                        // The flick page becomes the selection. Tags are reset on both the old and
                        // the new card so only the new one is marked.
                        int oldId = cardPageId;
                        cardPageId = flickCtl.CurrentPage;
                        AppClient.SetCurrentStoryCard(storyCard[cardPageId].StoryCardInfo);
                        storyCard[oldId].ResetTags();
                        storyCard[cardPageId].ResetTags();
                        if (banner != null)
                        {
                            banner.SetSelectedTag();
                        }
                    }
                    // The selection then closes the window through the back path. That call plays
                    // its own sound and sets Result to 0, which is overwritten to 1 below.
                    onClicked(0);
                    se = -1;
            	}
                break;
            // カード一覧から選択
            case 2:
                if (IsMissionClear == false)
                {
                    HomeScene.PlaySound(SoundId.SE_0010_OK);
                    // The list shows one card per group; openListWindowEx rebuilds the window only
                    // if the group changes.
                    StartCoroutine(openListWindowEx(gather(true)));
                }
                break;
            // TIPS
            case 3:
                HomeScene.PlaySound(SoundId.SE_0010_OK);
                switch(storyCard[cardPageId].StoryCardInfo.CardType)
                {
                    case StoryCardType.EventEnemy:
                    case StoryCardType.CampaignEnemy:
                        AppClient.SpotTutorial.OpenStrongEnemy(transform);
                        break;
                    case StoryCardType.ScoreAttack:
                        AppClient.SpotTutorial.OpenScoreAttack(transform);
                        break;
                    case StoryCardType.Bingo:
                    case StoryCardType.EventBingo:
                        AppClient.SpotTutorial.OpenBingoCard(transform);
                        break;
                    default:
                        AppClient.SpotTutorial.OpenMissionSelect(transform);
                        break;
                }
                break;
            }

            // Set after the switch, so a nested call such as onClicked(0) from case 1 does not
            // decide the final value.
            Result = id;
            if (se >= 0)
            {
            	HomeScene.PlaySound((SoundId)se);
            }
        }

        public void SetBanner(StoryCardInfo card, bool first)
        {
            StartCoroutine(setBanner(card, first));
        }
        /// <summary>
        /// When bannerRoot exists, this waits for Start to create the banner. It then restores the
        /// saved scale after CoSetup, so the banner shows the new card all at once.
        /// </summary>
        IEnumerator setBanner(StoryCardInfo card, bool first)
        {
            if (bannerRoot != null)
            {
                yield return new WaitUntil(() => banner != null);
            }
            if (banner != null)
            {
                yield return banner.CoSetup(card, false);
                banner.transform.localScale = bannerScale;
            }
        }

        /// <summary>
        /// isOpened is set only after setup, so button clicks are ignored during loading and
        /// opening.
        /// </summary>
        public IEnumerator Open(StoryCardInfo[] cards)
        {

            yield return new WaitUntil(() => cardParent != null);

            HomeScene.PlaySound(SoundId.SE_0050_Open);

            yield return setup(cards);

            isOpened = true;
        }

        /// <summary>
        /// In normal mode, the cards argument is ignored and the list is rebuilt through gather.
        /// </summary>
        IEnumerator setup(StoryCardInfo[] cards)
        {
            int n = cards.Length;

            if (IsMissionClear == true)
            {
                groupCards = cards;
                cardPageId = 0;
            }
            else
            {
                // 選択中のストーリーに見つからなければグループ選択パネルを開く
                {
                    var currentCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
                    // With no current card, a group list with closing disabled is shown first, so
                    // the user must pick one.
                    if (currentCard == null)
                    {
                        yield return openListWindow(gather(true), false, false);
                    }

                    currentCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
                    cards = gather();
                    // The current card must be among the cards gather returns now. If it is not,
                    // for example outside its time window, the user is asked again to pick a
                    // group.
                    var idx = System.Array.FindIndex(cards, c => c.Id == currentCard.Id);
                    if (idx < 0)
                    {
                        yield return openListWindow(gather(true), false, false);
                        currentCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
                        cards = gather();
                    }
                    // Only cards sharing the current card's group become pages.
                    groupCards = System.Array.FindAll(cards, c => c.GroupId == currentCard.GroupId);
                    n = groupCards.Length;
                    cardPageId = 0;
                    int cardId = AppClient.GetCurrentStoryCardId();
                    // Page 0 is the fallback if the stored current card id is not in the group.
                    for (int i=0; i<groupCards.Length; ++i)
                    {
                        if (groupCards[i].Id == cardId)
                        {
                            cardPageId = i;
                            break;
                        }
                    }
                }

                // カードの初期位置セット
                cardPos.x = -cardPageId * PAGE_WIDTH;
                // Puts the selected page under the view. In mission-clear mode this is skipped and
                // cardPos keeps its previous value.
                cardParent.localPosition = cardPos;
            }

            // backグラ
            SetBanner(groupCards[cardPageId], true);

            // 既存のカードを削除
            if (storyCard != null)
            {
                // When setup runs again from openListWindowEx, the old cards are removed. The
                // yielded frame lets Unity finish destroying them before the replacements are
                // created.
                for (int i = 0; i < storyCard.Length; ++i)
                {
                    Destroy(storyCard[i].gameObject);
                }
                yield return null;
            }
            storyCard = new StoryCardCard[n];
            List<Coroutine> coLoad = new List<Coroutine>();
            for (int i = 0; i < n; i++)
            {
                // Creation starts at the current page and wraps. With n = 4 and cardPageId = 2,
                // the order is 2, 3, 0, 1, so the visible card is created first.
                int index = (i + cardPageId) % n;
                var card = groupCards[index];

                if (isClosing == true) break;

                GameObject obj;
                // The prefab is chosen by card type; Bingo and EventBingo share cardObjBingo.
                switch (card.CardType)
                {
                    case StoryCardType.EventEnemy:
                        var card_obj0 = cardObjEventEnemy;
                        obj = Object.Instantiate(card_obj0, cardParent, false);
                        break;
                    case StoryCardType.ScoreAttack:
                        var card_obj1 = cardObjScoreAttack;
                        obj = Object.Instantiate(card_obj1, cardParent, false);
                        break;
                    case StoryCardType.CampaignEnemy:
                        var card_obj2 = cardObjCampaignEnemy;
                        obj = Object.Instantiate(card_obj2, cardParent, false);
                        break;
                    case StoryCardType.Bingo:
                        var card_obj3 = cardObjBingo;
                        obj = Object.Instantiate(card_obj3, cardParent, false);
                        break;
                    case StoryCardType.EventBingo:
                        var card_obj4 = cardObjBingo;
                        obj = Object.Instantiate(card_obj4, cardParent, false);
                        break;
                    default:
                        var card_obj5 = cardObj;
                        obj = Object.Instantiate(card_obj5, cardParent, false);
                        break;
                }
                storyCard[index] = obj.GetComponent<StoryCardCard>();
                if (index == cardPageId)
                {
                    // The visible card is set up in place and awaited until opened. Only then does
                    // the window become ready, and never in mission-clear mode.
                    yield return storyCard[index].Setup(this, index, card, n);
                    yield return new WaitUntil(() => storyCard[index].IsOpened == true);
                    IsReady = !IsMissionClear;
                }
                else
                {
                    // The other cards load in parallel while the loop continues.
                    coLoad.Add(StartCoroutine(storyCard[index].Setup(this, index, card, n)));
                }

                if (isClosing == true) break;
            }

            // Once closing has begun, the remaining loads are stopped instead of awaited.
            for (int i = 0; i < coLoad.Count; ++i)
            {
                if (isClosing == true)
                {
                    StopCoroutine(coLoad[i]);
                }
                else
                {
                    yield return coLoad[i];
                }
            }

            if (isClosing == false)
            {
                // Flick
                List<GameObject> list = new List<GameObject>();
                for (int i = 0; i < storyCard.Length; ++i)
                {
                    list.Add(storyCard[i].gameObject);
                }

                // FlickCtl is built over every card object, in index order.
                flickCtl = new FlickCtl(Engine.UiCamera, storyCard.Length, list, PAGE_WIDTH);
                flickCtl.ChangeCurrentPage(cardPageId, true);
                // The strip offset now comes from FlickCtl, which was just moved to cardPageId, so
                // the base position goes back to 0.
                cardPos.x = 0f;
                flickCtl.DisableFlick = IsMissionClear;
                prevFlickPage = flickCtl.CurrentPage;
            }

            // From here on, runs even when closing, so arrows and the sprite still use
            // storyCard[cardPageId].
            maxpages = storyCard.Length;
            setArrowButton(true);
            isEnableArrow = true;

            // Sprite 0 marks a playable card and sprite 1 a card that is not.
            challengeButtonImage.sprite = challengeButtonSprite[storyCard[cardPageId].IsPlayable == true ? 0 : 1];

            // 強敵出撃・スコアアタック限定TIPS
            if (HomeScene.Instance.Tutorial == null)
            {
                // Each tip type is shown only while its check returns false, and only after every
                // card has opened. This is skipped while the home scene runs a tutorial.
                switch(storyCard[cardPageId].StoryCardInfo.CardType)
                {
                    case StoryCardType.EventEnemy:
                    case StoryCardType.CampaignEnemy:
                        {
                            if (AppClient.SpotTutorial.CheckStrongEnemy() == false)
                            {
                                for (int i = 0; i < storyCard.Length; ++i)
                                {
                                    yield return new WaitUntil(() => storyCard[i].IsOpened == true);
                                }
                                AppClient.SpotTutorial.OpenStrongEnemy(this.transform);
                            }
                        }
                        break;
                    case StoryCardType.ScoreAttack:
                        {
                            if (AppClient.SpotTutorial.CheckScoreAttack() == false)
                            {
                                for (int i = 0; i < storyCard.Length; ++i)
                                {
                                    yield return new WaitUntil(() => storyCard[i].IsOpened == true);
                                }
                                AppClient.SpotTutorial.OpenScoreAttack(this.transform);
                            }
                        }
                        break;
                    case StoryCardType.Bingo:
                    case StoryCardType.EventBingo:
                        {
                            if (AppClient.SpotTutorial.CheckBingoCard() == false)
                            {
                                for (int i = 0; i < storyCard.Length; ++i)
                                {
                                    yield return new WaitUntil(() => storyCard[i].IsOpened == true);
                                }
                                AppClient.SpotTutorial.OpenBingoCard(this.transform);
                            }
                        }
                        break;
                    default:
                        {
                            if (AppClient.SpotTutorial.CheckMissionSelect() == false)
                            {
                                for (int i = 0; i < storyCard.Length; ++i)
                                {
                                    yield return new WaitUntil(() => storyCard[i].IsOpened == true);
                                }
                                AppClient.SpotTutorial.OpenMissionSelect(this.transform);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// With forGroupSelect, keeps one representative card per group and sorts them by CardMode.
        /// The result is then reordered: permanent cards first, then bingo, then the rest.
        /// </summary>
        StoryCardInfo[] gather(bool forGroupSelect = false)
        {
            var all_cards = ResourceManager.StoryCardDatabase.GetCardAll(); // 取得時に時間チェックはしない
            int n = all_cards.Length;
            List<StoryCardInfo> all_card_list = new List<StoryCardInfo>();
            List<StoryCardInfo> pickup_list = new List<StoryCardInfo>();
            List<int> group_list = new List<int>();

            all_card_list.AddRange(all_cards);

            // 開放状況
            long utc_offset = 9 * 60 * 60;
            for (int i = 0; i < n; i++)
            {
                var card = all_card_list[i];

                // 公開時間チェック
                long now = AppClient.CurrentUnixSeconds;
                // Start and end are shifted by utc_offset (32400 s) before comparing with now.
                // StartTime 1000 gives bg = 33400, so the card stays hidden while now is below
                // that.
                long bg = card.StartTime + utc_offset;
                long ed = card.EndTime + utc_offset;
                if (bg > now || ed < now)
                {
                    continue;
                }

                // An unfinished card with a predecessor id is dropped when that predecessor is not
                // found in the database.
                if (card.progress.mission_clear_count < card.GetMissionCount() && card.PrevId > 0)
                {
                    var prevCard = ResourceManager.StoryCardDatabase.GetCardById(card.PrevId);
                    if (prevCard == null)
                    {
                        continue;
                    }
                }

                if (forGroupSelect == true)
                {
                    // グループごとに1つ
                    int gidx = group_list.FindIndex(c => c == card.GroupId);
                    // group_list and pickup_list always grow together, so gidx also indexes the
                    // group's representative in pickup_list.
                    if (gidx < 0)
                    {
                        pickup_list.Add(card);
                        group_list.Add(card.GroupId);
                    }
                    else
                    {
                        if (card.IsBingoCard == true)
                        {
                            // ビンゴカードの場合は全体攻略済みならカードは選ばない
                            if (pickup_list[gidx].progress.card_clear == true && card.progress.card_clear == false)
                            {
                                // For bingo, an uncleared card replaces a representative whose
                                // card is already cleared.
                                pickup_list[gidx] = card;
                            }
                        }
                        else if (card.progress.mission_clear_count >= card.GetMissionCount())
                        {
                            // 全クリアしているものを優先して表示( カードも選ぶ場合があるため )
                            pickup_list[gidx] = card;
                        }
                        else if (pickup_list[gidx].progress.mission_clear_count >= pickup_list[gidx].GetMissionCount())
                        {
                            // 全クリアしているものより未クリアのものを優先して表示
                            pickup_list[gidx] = card;
                        }
                    }
                }
                else
                {
                    pickup_list.Add(card);
                }
            }

            if (forGroupSelect == true)
            {
                // Ascending by CardMode. List.Sort is not stable, so cards with equal mode may
                // change order.
                pickup_list.Sort((a, b) => { return (int)a.CardMode - (int)b.CardMode; });
            }

            // 常設はリストの先頭
            all_card_list.Clear();
            // The final order comes from three FindAll passes over pickup_list.
            all_card_list.AddRange(pickup_list.FindAll(a => a.IsPermanent == true));

            // ビンゴ
            all_card_list.AddRange(pickup_list.FindAll(a => a.IsBingo == true));

            // その他
            all_card_list.AddRange(pickup_list.FindAll(a => a.IsPermanent == false && a.IsBingo == false));

            return all_card_list.ToArray();
        }

        /// <summary>
        /// Example with maxpages 3: on page 0 only the forward arrow shows, and on page 2 only the
        /// back arrow shows.
        /// </summary>
        void setArrowButton(bool visible = true)
        {
            arrowButton[0].gameObject.SetActive(visible == true && IsMissionClear == false && cardPageId > 0);
            arrowButton[1].gameObject.SetActive(visible == true && IsMissionClear == false && cardPageId < maxpages -1);
        }

        /// <summary>
        /// Paging is ignored while the flick is still moving or while the group list is open. It
        /// moves only to a neighbour card that is ready.
        /// </summary>
        void onClickedArrow(int n)
        {
            if (flickCtl.IsInterpolating == true || isEnableArrow == false) return;

            switch(n)
            {
            case 0:
                if (cardPageId > 0 && storyCard[cardPageId-1].IsReady == true)
                {
                    cardPageId--;
                    flickCtl.ChangeCurrentPage(cardPageId);
                    setArrowButton(true);

                    HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
                }
                break;
            case 1:
                if (cardPageId < maxpages - 1 && storyCard[cardPageId+1].IsReady == true)
                {
                    cardPageId++;
                    flickCtl.ChangeCurrentPage(cardPageId);
                    setArrowButton(true);

                    HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
                }
                break;
            }
        }

        /// <summary>
        /// The list is created under this window and stored in listWindow, and this waits for it to
        /// finish. Because Unity treats destroyed objects as null, IsListWindow and the listWindow
        /// checks turn false once it is gone.
        /// </summary>
        IEnumerator openListWindow(StoryCardInfo[] cards, bool isCardClear, bool isEnableClose = true)
        {
            var res = ResourceManager.LoadAssetAsync<GameObject>("StoryCardListWindow");
            yield return new WaitUntil(() => res.IsDone == true);

            var obj = Object.Instantiate(res.GetAsset<GameObject>(), transform, false);

            listWindow = obj.GetComponent<StoryCardList>();

            yield return listWindow.Open(cards, isCardClear, isEnableClose);

            Object.Destroy(obj, 0f);
        }

        /// <summary>
        /// Arrows are disabled while the list is open. A cancel, or a choice within the same group,
        /// just turns them back on.
        /// </summary>
        IEnumerator openListWindowEx(StoryCardInfo[] cards)
        {
            isEnableArrow = false;

            var currentCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
            int group_id = (currentCard != null) ? currentCard.GroupId : 0;

            yield return openListWindow(cards, false);

            if (StoryCardList.IsCancel == true)
            {
                isEnableArrow = true;
                yield break;
            }

            currentCard = ResourceManager.StoryCardDatabase.GetCurrentCard();
            if (currentCard == null || group_id == currentCard.GroupId)
            {
                isEnableArrow = true;
                yield break;
            }

            isOpened = false;

            HomeScene.PlaySound(SoundId.SE_0050_Open);
            // The IN animation restarts from its first frame so the rebuilt group opens like a new
            // window.
            rootAnim.Play("IN", -1, 0f);

            yield return setup(cards);

            // Finds the page of the stored current card again after the rebuild. setup has already
            // turned the arrows back on.
            for (int i=0; i<groupCards.Length; ++i)
            {
                if (groupCards[i].Id == AppClient.GetCurrentStoryCardId())
                {
                    cardPageId = i;
                    break;
                }
            }

            for (int i = 0; i < storyCard.Length; i++)
            {
                storyCard[i].ResetTags();
            }

            if (banner != null)
            {
                banner.SetSelectedTag();
            }

            isOpened = true;
        }

        IEnumerator checkReady(int k)
        {
            yield return new WaitUntil(() => storyCard[k].IsOpened);
            IsReady = !IsMissionClear;
        }

        /// <summary>
        /// While the group list is open, this closes only the list and leaves the window.
        /// </summary>
        public IEnumerator Close()
        {
            if (listWindow != null)
            {
                listWindow.Close();
                yield break;
            }

            HomeScene.PlaySound(SoundId.SE_0060_Close);
            rootAnim.Play("OUT", -1, 0f);

            // The flick page is preferred, because cardPageId can lag behind a flick.
            var page = flickCtl != null ? flickCtl.CurrentPage : cardPageId;
            yield return storyCard[page].Close();

            Destroy(gameObject, 0f);

            EngineSingleton<AppClient>.Instance.ResumeMansion();
        }

        /// <summary>
        /// Opens in mission-clear mode, plays each card's clear sequence, then closes. It ends on a
        /// forced group list when nextCard[0] is 0 and the card is not score attack or bingo.
        /// </summary>
        public IEnumerator ClearMission(StoryCardInfo[] cards, bool isVictory, int[] nextCard)
        {
            yield return Open(cards);

            yield return clearMission(isVictory, nextCard);

            HomeScene.PlaySound(SoundId.SE_0060_Close);
            rootAnim.Play("OUT", -1, 0f);

            var page = flickCtl != null ? flickCtl.CurrentPage : cardPageId;
            yield return storyCard[page].Close();


            if (nextCard[0] == 0 &&
                !(storyCard[page].StoryCardInfo.IsScoreAttack ||
                  storyCard[page].StoryCardInfo.IsBingo ||
                  storyCard[page].StoryCardInfo.IsEventBingo))
            {
                rootAnim.gameObject.SetActive(false);
                yield return openListWindow(gather(true), true, false);
            }

            Destroy(gameObject, 0f);

            EngineSingleton<AppClient>.Instance.ResumeMansion();
        }

        /// <summary>
        /// Cards play their clear sequence in page order, and only the first receives the original
        /// isVictory. After each card the flick moves to the next page and that card becomes
        /// current. The final wait depends on the last card's type.
        /// </summary>
        IEnumerator clearMission(bool isVictory, int[] nextCard)
        {
            for (int i = 0; i < storyCard.Length; ++i)
            {
                yield return storyCard[i].ClearMission(isVictory, nextCard);
                if (++cardPageId < storyCard.Length)
                {
                    yield return waitSec(0.5f, 0f);
                    flickCtl.ChangeCurrentPage(cardPageId);
                    yield return new WaitUntil(() => flickCtl.IsMoved == false);
                    AppClient.SetCurrentStoryCard(storyCard[cardPageId].StoryCardInfo);
                }
                else
                {
                    if (storyCard[i].StoryCardInfo.IsScoreAttack)
                    {
                        // 最後にスタンプ(){} 無し
                    }
                    else if (storyCard[i].StoryCardInfo.IsBingo || storyCard[i].StoryCardInfo.IsEventBingo)
                    {
                        yield return waitSec(3f, 1f);
                    }
                    else if (nextCard[0] == 0)
                    {
                        yield return waitSec(0.5f, 0f);
                    }
                    else
                    {
                        yield return waitSec(3f, 1f);
                    }
                }
                // Only the first card can receive a true isVictory; later cards get false.
                isVictory = false;
            }
            // The window is marked ready here, which setup never does in mission-clear mode.
            IsReady = true;
        }

        /// <summary>
        /// Counts down sec using frame time. Once more than secskip seconds have passed, a touch
        /// that begins and then ends stops the wait early. With (3, 1), a tap after the first
        /// second skips the rest; a secskip of 0 disables skipping.
        /// </summary>
        IEnumerator waitSec(float sec, float secskip)
        {
            float waitSec = sec;
            int touchState = 0;
            while (waitSec > 0f)
            {
                waitSec -= Time.deltaTime;
                if (waitSec < 0f)
                {
                    waitSec = 0f;
                }

                // Elapsed time is sec - waitSec, so with secskip 1 the touch check starts only
                // after one full second.
                if (secskip > 0f && (sec - waitSec) > secskip)
                {
                    if (touchState == 0)
                    {
                        if (isTouchBegan() == true)
                        {
                            touchState = 1;
                        }
                    }
                    else
                    {
                        if (isTouchEnded() == true)
                        {
                            break;
                        }
                    }
                }

                yield return null;
            }
        }


        /// <summary>
        /// Only the first touch is checked, and its phase must be seen in the frame when it
        /// happens.
        /// </summary>
        bool isTouchBegan() { return Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began; }
        bool isTouchEnded() { return Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended; }
    }
}
