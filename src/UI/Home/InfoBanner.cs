/*
 * Fills one info banner: takes its background sprite from the window's bannerTextures by the
 * entry's type and shows the entry's desc when one is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
    public class InfoBanner : MonoBehaviour
    {
        public Image	bg;
        public TextMeshProUGUI text;

        private InfoWindow infoWindow;

        private void Start(){
		
        }

        public void Setup(InfoWindow infoWindow, InfoInfo info){
            this.infoWindow = infoWindow;
            bg.sprite = infoWindow.bannerTextures[info.type];
            // A null desc keeps whatever text the banner prefab already shows.
            if(info.desc != null){
                text.text = info.desc;
            }
        }
    }
}
