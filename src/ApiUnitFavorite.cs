/*
 * Registers a favorite unit by unit_id and applies the reply. Post sends to the fixed favorite
 * path. On WebApiStatus.OK the Response made in the constructor passes u_unit_favorite to
 * AppClient.LoadPlayerUnitFavorite, then runs LoadPlayerData and logs.
 */
using System;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - お気に入りユニット登録
    /// </summary>
    [Serializable]
    public class ApiUnitFavorite : ApiBase
    {
        /// <summary>
        /// Unit ID for this request, typed ulong like the unit IDs in the other unit requests.
        /// </summary>
        public ulong unit_id;

        /// <summary>url</summary>
        string url = "api/unit/favorite.json";

        /// <summary>impliment ApiBase</summary>
        public ApiUnitFavorite()
        {
            response = new Response();
        }

        /// <summary>url void</summary>
        public override void Post()
        {
            Post(url);
        }

        /// <summary>response の型変換</summary>
        public Response ResponseData
        {
            get { return (Response)response; }
        }

        /// <summary>
        /// API返却データクラス
        /// </summary>
        [Serializable]
        public class Response : ResponseBase
        {
            /// <summary>お気に入りユニット</summary>
            public U_UnitFavorite u_unit_favorite;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    // The favorite is loaded before LoadPlayerData, keeping the order that every
                    // reply here uses.
                    AppClient.LoadPlayerUnitFavorite(this.u_unit_favorite);
                    AppClient.LoadPlayerData(ResourceManager.PlayerData);
                    report();
                }
                return StatusCode;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // Logs the favorite object inside brackets; a null one prints '[]'.
                reportResult(
                    "u_unit_favorite : " + "[" + u_unit_favorite + "]" +
                    "\n"
                );
            }
        }
    }
}
