/*
 * Shows one furniture item icon for either the furniture change list or the furniture shop. Start
 * hides the tags, adds pointer click and pointer down entries to an EventTrigger and spins the
 * image while no sprite is loaded. Each Setup overload stores the owner it belongs to, loads the
 * item's icon sprite asynchronously, stops the spin, and then shows either the placed tag or the
 * price and category tags. Pointer events are passed to whichever owner has been set, and the
 * furniture change owner wins when both are set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using Mansion3d;
using TMPro;


namespace UI.Home
{
	public class ItemIcon : MonoBehaviour {
        private FurnitureChange	furnitureChange;
        private FurnitureShop	furnitureShop;

        public int				Id;
        public Image			image;
        public Transform		frameRoot;
		public GameObject		tagPlaced;
        public TextMeshProUGUI	placedText;
		public GameObject		tagPrice;
        public GameObject[]		priceRoot;
        public TextMeshProUGUI[]priceText;
        public Image[]			priceIcon;
        public Sprite[]			priceIconSprite;
        public GameObject		tagCategory;
        public TextMeshProUGUI	categoryText;
        public TextMeshProUGUI	expText;

        /// <summary>
        /// Handle of the rot spin started in Start; setId stops it once a sprite has arrived.
        /// </summary>
        private Coroutine coRot;

        private void Start(){
            tagPlaced.SetActive(false);
            if(tagPrice != null){
                tagPrice.SetActive(false);
            }
            if(tagCategory != null){
                tagCategory.SetActive(false);
            }

			// ドラッグ対策
            var event_trigger = GetComponent<EventTrigger>();
            // Reuses an existing EventTrigger or adds a new one, so the two entries below are
            // appended to any triggers that are already there.
            if(event_trigger == null){
                event_trigger = gameObject.AddComponent<EventTrigger>();
            }
            var entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback.AddListener(OnPointerClick);
            event_trigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener(OnPointerDown);
            event_trigger.triggers.Add(entry);

            coRot = StartCoroutine(rot());
        }

        private IEnumerator rot(){
            // Starts at a random angle and turns 300 degrees per second, so the speed does not
            // depend on the frame rate.
            float rz = UnityEngine.Random.Range(0, 360);
            while(true){
                rz += 300 * Time.deltaTime;
                image.transform.localRotation = Quaternion.Euler(0, 0, rz);
                yield return null;
            }
        }

        public IEnumerator Setup(FurnitureChange _furnitureChange, int item_id, bool placed=false){
            // Only the first owner passed in is kept; later calls do not replace it.
            if(furnitureChange == null){
                furnitureChange = _furnitureChange;
            }

            yield return Setup(item_id);

            ActivatePlaceTag(placed);
        }

        /// <summary>
        /// When act is given, it runs with the item id after the sprite, tags and exp text have
        /// been set.
        /// </summary>
        public IEnumerator Setup(FurnitureShop _furnitureShop, int item_id, Action<int> act=null){
            if(furnitureShop == null){
                furnitureShop = _furnitureShop;
            }

            yield return Setup(item_id);

            ActivatePriceTag(true);
            ActivateCategoryTag(true);

            var info = ResourceManager.ItemDatabase.GetInfo(item_id);
            expText.text = info.MansionExp.ToString();
            if(act != null){
                act(item_id);
            }
        }

        /// <summary>
        /// Waits for the async sprite load to finish, then waits until image is assigned, and only
        /// then lets setId apply the sprite.
        /// </summary>
        public IEnumerator Setup(int item_id){
            var name = ResourceManager.ItemDatabase.GetIconName(item_id);
			ResourceWrapper res = ResourceManager.LoadAssetAsync<Sprite>(name);
			yield return new WaitUntil(()=>res.IsDone);
			var spr = res.GetAsset<Sprite>();
            yield return new WaitUntil(()=>image != null);
            setId(item_id, spr);
        }

        /// <summary>
        /// Stops the spin and resets the rotation even when the id is unchanged. The sprite is
        /// replaced only when item_id differs from Id, and the return value reports whether that
        /// happened. An icon whose serialized Id already equals item_id keeps its current sprite.
        /// </summary>
        private bool setId(int item_id, Sprite spr){
            if(coRot != null){
                StopCoroutine(coRot);
            }
            image.transform.localRotation = Quaternion.identity;

            if(Id != item_id){
                Id = item_id;
                image.sprite = spr;
                return true;
            }
            return false;
        }

        public void ActivatePlaceTag(bool active){
            if(tagPlaced != null){
                tagPlaced.SetActive(active);
            }
        }

        /// <summary>
        /// Only true has an effect: it reuses the placed tag with the purchased text and hides the
        /// price tag, while false leaves both tags as they are.
        /// </summary>
        public void ActivatePurchasedTag(bool active){
            if(active){
                if(tagPlaced != null){
                    tagPlaced.SetActive(true);
                    placedText.text = ResourceManager.TextDatabase.GetCommonText("DecoPuchased");
                }
                if(tagPrice != null){
                    tagPrice.SetActive(false);
                }
            }
        }

        public void ActivatePriceTag(bool active){
            if(tagPrice != null){
                tagPrice.SetActive(active);
                var info = ResourceManager.ItemDatabase.GetInfo(Id);
                // Picks the second currency: Price[2] if it is positive, else Price[1] if it is
                // positive, else -1. For example, Price {500, 0, 30} gives type 2, which shows 500
                // in priceText[1], 30 in priceText[2] and uses priceIconSprite[1]; Price {500, 0,
                // 0} gives -1 and shows only 500 in priceText[0].
                var type = info.Price[2] > 0 ? 2 : info.Price[1] > 0 ? 1 : -1;
                if(type > 0){
                    priceRoot[0].SetActive(false);
                    priceRoot[1].SetActive(true);
                    priceText[1].text = info.Price[0].ToString("N0");
                    priceText[2].text = info.Price[type].ToString("N0");
                    priceIcon[2].sprite = priceIconSprite[type-1];
                }else{
                    priceRoot[0].SetActive(true);
                    priceRoot[1].SetActive(false);
                    priceText[0].text = info.Price[0].ToString("N0");
                }
            }
        }

        public void ActivateCategoryTag(bool active){
            if(tagCategory != null){
                tagCategory.SetActive(active);
            }
            // The category text is refreshed only when the tag is being shown, and this runs even
            // when tagCategory is unset.
            if(categoryText != null && active){
                var info = ResourceManager.ItemDatabase.GetInfo(Id);
                categoryText.text = info.CategoryText;
            }
        }

        public void OnPointerDown(BaseEventData eventData){
            if(furnitureChange != null){
                furnitureChange.OnPointerDown(eventData);
            }else if(furnitureShop != null){
                furnitureShop.OnPointerDown(eventData);
            }
        }

        public void OnPointerClick(BaseEventData eventData){
            // A click selects this icon's Id in its owner, and the furniture change owner wins
            // when both are set.
            if(furnitureChange != null){
                furnitureChange.SetSelected(Id);
            }else if(furnitureShop != null){
                furnitureShop.SetSelected(Id);
            }
        }
	}
}
