/*
 * Shows a row of character power icons: Awake makes one CharacterPowerIcon under each root, Setup
 * fills them in order from character ids, and Show activates the panel with a slide sound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class BattleIntroPower : EngineBehaviour
    {
        public GameObject PowerIconPrefab;
        private List<CharacterPowerIcon> icons = new List<CharacterPowerIcon>();
        public GameObject[] PowerIconRoots;
        public Animator Anim;

        public bool IsComplete
        {
            get
            {
                bool flag = Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
                return flag;
            }
        }

        private void Awake()
        {
            for (int i = 0; i < PowerIconRoots.Length; i++)
            {
                GameObject gameObject = InstantiatePrefab(PowerIconPrefab, PowerIconRoots[i], false);
                icons.Add(gameObject.GetComponent<CharacterPowerIcon>());
            }
        }

        public void Setup(ulong[] charaId)
        {
            // Ids map to icons by index, so charaId may hold at most as many entries as
            // PowerIconRoots; icons past its length keep what they showed before.
            for (int i = 0; i < charaId.Length; i++)
            {
                icons[i].Setup(charaId[i]);
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0090_SlideUI, false);
        }
    }
}
