using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Home
{
    //! プロフィールダイアログ
    public class CharacterProfileWindow : PageBase
    {
    }
}
