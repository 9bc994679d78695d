/*
 * Sends a room-release request carrying room_no to the fixed release path and exposes the reply
 * through ResponseData.
 */
using System;

public partial class WebApiManager
{
    /// <summary>
    /// API通信インターフェース
    ///  - 屋敷部屋解放
    /// </summary>
    [Serializable]
    public partial class ApiRoomRelease : ApiBase
    {
        public int room_no;
        /// <summary>url</summary>
        string url = "api/room/release.json";

        /// <summary>impliment ApiBase</summary>
        public ApiRoomRelease()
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
            // Casts the response made in the constructor; a response of another type would throw.
            get { return (Response)response; }
        }
    }
}
