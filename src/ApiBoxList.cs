/*
 * Fetches the current gift-box list. Post sends to the fixed list path, and the reply object made
 * in the constructor exposes u_box through ResponseData. Its Setup changes no shared state and
 * only logs on WebApiStatus.OK.
 */
using System;
using UnityEngine;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース プレゼントボックス一覧取得
    /// </summary>
    [Serializable]
    public class ApiBoxList : ApiBase
    {
        /// <summary>url</summary>
        string url = "api/box/list.json";

        /// <summary>impliment ApiBase</summary>
        public ApiBoxList()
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
            /// <summary>プレゼントボックス一覧</summary>
            public U_Box[] u_box;

            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                // A non-OK status skips the log but is still returned through StatusCode.
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    report();
                }
                return StatusCode;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // A list of five boxes logs as 'u_box : [' + type name + '], 5'; a null list logs
                // as 'u_box : [], 0'.
                reportResult(
                    "u_box : " + "[" + u_box + "], " + (u_box != null ? u_box.Length : 0) +
                    "\n"
                );
            }
        }
    }
}
