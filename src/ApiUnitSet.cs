/*
 * Registers a unit formation made of a leader unit and a sub unit. The caller sets leader_unit_id
 * and sub_unit_id, and Post sends to the fixed set path. The Response made in the constructor
 * holds u_unit_set and, on WebApiStatus.OK, only logs it, so callers read the formation through
 * ResponseData.
 */
using System;
using UnityEngine;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - ユニット編成登録
    /// </summary>
	[Serializable]
	public class ApiUnitSet : ApiBase
	{
        /// <summary>リーダー登録対象unit_id</summary>
        public ulong leader_unit_id;

        /// <summary>サブ登録対象unit_id</summary>
        public ulong sub_unit_id;

        /// <summary>url</summary>
        string url = "api/unit/set.json";

        /// <summary>impliment ApiBase</summary>
        public ApiUnitSet()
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
            /// <summary>ユニット編成</summary>
            public U_UnitSet u_unit_set;


            /// <summary>データを受け取るとき加工します</summary>
            public override WebApiStatus Setup(string json, string url)
            {
                // No AppClient loader is called, so shared state stays as it was.
                if (base.Setup(json, url) == WebApiStatus.OK)
                {
                    report();
                }
                return StatusCode;
            }

            /// <summary>デバッグログ</summary>
            private void report()
            {
                // Prints only the bracketed object, so the line ends with ', ' before the newline
                // and carries no count.
                reportResult(
                    "u_unit_set : " + "[" + u_unit_set + "], " +
                    "\n"
                );
            }
        }
	}
}
