using System.Net;
using System.Web;

namespace Util.Http.Base
{
    /// <summary>
    /// start to send request
    /// </summary>
    /// <param name="request">HttpWebRequest</param>
    /// <returns>send request right now or not</returns>
    public delegate bool ReadyToRequestDelegate(string tag, HttpWebRequest request);

    /// <summary>
    /// start to response
    /// </summary>
    /// <param name="response">HttpWebResponse</param>
    /// <returns>response right now or not</returns>
    public delegate bool ReadyToResponseDelegate(string tag, HttpWebResponse response);
}
