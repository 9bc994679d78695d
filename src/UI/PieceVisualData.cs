/*
 * Holds settings with no behaviour of its own: boss texture flags, a shape order interval, three
 * sprites and three effect prefabs.
 */
using UnityEngine;

namespace UI
{
    public class PieceVisualData : EngineBehaviour
    {
        public bool UseBoss1Tex, UseBoss2Tex;
        public float ShapeOrderInterval = 0.05f;

        public Sprite CharaTexture, BaseTexture, OverlayTexture;

        public GameObject EraseEffect;
        public GameObject StandEffect;
        public GameObject ProcEffect;
    }
}
