using Newtonsoft.Json.Linq;

namespace PelraVik.OptiC3
{
    /// <summary>
    /// Web Socket Message
    /// 웹소켓 메세지
    /// </summary>
    public class WebSocketMessage
    {
        /// <summary>
        /// <para><KOR>클라이언트와 연결 식별자</KOR></para>
        /// </summary>
        string client;

        /// <summary>
        /// <para><KOR>ID</KOR></para>
        /// </summary>
        int id;
        /// <summary>
        /// <KOR>ID</KOR>
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// <para><KOR>요청 메세지</KOR></para>
        /// </summary>
        string request;
        /// <summary>
        /// <KOR>요청 메세지</KOR>
        /// </summary>
        public string Request
        {
            get { return request; }
            set { request = value; }
        }

        /// <summary>
        /// <para><KOR>응답</KOR></para>
        /// </summary>
        string response;
        /// <summary>
        /// <KOR>응답</KOR>
        /// </summary>
        public string Response
        {
            get { return response; }
            set { response = value; }
        }

        /// <summary>
        /// <para><KOR>명령</KOR></para>
        /// </summary>
        string method;
        /// <summary>
        /// <KOR>명령</KOR>
        /// </summary>
        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// <para><KOR>매개변수</KOR></para>
        /// </summary>
        string parameter;
        /// <summary>
        /// <KOR>매개변수</KOR>
        /// </summary>
        public string Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        /// <summary>
        /// <para><KOR>성공 여부</KOR></para>
        /// </summary>
        bool isSuccess = false;
        /// <summary>
        /// <KOR>성공 여부</KOR>
        /// </summary>
        public bool IsSuccess
        {
            get { return isSuccess; }
            set { isSuccess = value; }
        }
        
        /// <summary>
        /// Leaves every field at its default, so Id is 0 and the strings are null until set.
        /// </summary>
        public WebSocketMessage()
        {

        }

        /// <summary>
        /// <para><KOR>클라이언트 요청 메세지 파싱</KOR></para>
        /// </summary>
        /// <param name="request"><KOR>요청 메세지 문자열</KOR></param>
        public WebSocketMessage(string request)
        {   
            // Parsing throws on malformed JSON, so a message object is only built from a
            // well-formed request. The casts below throw if id is missing or not numeric.
            dynamic temp = JObject.Parse(request);

            Id = (int)temp.id;
            Method = (string)temp.method;
            // The first parameter; null for a message with only a method.
            Parameter = (string)temp.param1;

            // The raw request is kept unchanged so it can be echoed or logged alongside the parsed
            // fields.
            this.Request = request;
        }

        /// <summary>
        /// <para><KOR>명령과 성공여부</KOR></para>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Gives text such as "focus True" for logging; a null Method yields a leading space.
            return Method + " " + IsSuccess.ToString();
        }

        /// <summary>
        /// Overwrites IsSuccess on every call, so the last checked response wins. The response
        /// string itself is not stored here.
        /// </summary>
        internal void CheckSuccess(string response)
        {   //성공 여부 체크
            dynamic temp = JObject.Parse(response);
            // Success is true only when "result" compares equal to true; a missing, null or false
            // result leaves IsSuccess false.
            IsSuccess = temp.result == true ? true : false;
        }

        /// <summary>
        /// Keeps the camera's reply to this message.
        /// </summary>
        public void Respond(string response)
        {
            Response = response;
        }
    }
}
