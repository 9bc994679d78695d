/*
 * Fetches the gift-box history. Post sends to the fixed history path, and the Response built in
 * the constructor, reached through ResponseData, carries u_box_history. Its Setup does nothing
 * beyond logging on an OK status.
 */
using System;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース プレゼントボックス履歴取得
    /// </summary>
    [Serializable]
    public class ApiBoxHistory : ApiBase
    {
        /// <summary>url</summary>
        string url = "api/box/history.json";

        /// <summary>impliment ApiBase</summary>
        public ApiBoxHistory()
        {
            // ResponseData casts this object back, so it must stay the nested Response type.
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
            /// <summary>プレゼントボックス履歴一覧</summary>
            public U_Box[] u_box_history;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    report();
                }
                return StatusCode;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // Logs the history array's type name and its length, or 0 when the array is null.
                reportResult(
                    "u_box_history : " + "[" + u_box_history + "], " + (u_box_history != null ? u_box_history.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
