// Stand-in for the Aliyun SDK core (Aliyun.Acs.Core), not that library: the SMS service makes no
// network call. GetCommonResponse delivers the SMS by printing its phone number and TemplateParam
// (the code) on the console, and answers with a body computed from the request.
using System;
using System.Collections.Generic;
using System.Text;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
    }

    public class DefaultProfile : IClientProfile
    {
        public static IClientProfile GetProfile(string regionId, string accessKeyId, string secret) => new DefaultProfile();
    }
}

namespace Aliyun.Acs.Core.Http
{
    public enum MethodType
    {
        GET,
        POST
    }

    public class HttpResponse
    {
        public byte[] Content { get; set; }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
    }

    public class ServerException : Exception
    {
    }
}

namespace Aliyun.Acs.Core
{
    public class CommonRequest
    {
        readonly Dictionary<string, string> query = new Dictionary<string, string>();

        public MethodType Method { get; set; }
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }

        public void AddQueryParameters(string key, string value) => query[key] = value;

        internal string Query(string key) => query.TryGetValue(key, out var value) ? value : "";
    }

    public class CommonResponse
    {
        public HttpResponse HttpResponse { get; set; }
    }

    public class DefaultAcsClient
    {
        public DefaultAcsClient(IClientProfile profile)
        {
        }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            var phone = request.Query("PhoneNumbers");
            Console.WriteLine($"[sms] {phone} {request.Query("TemplateParam")}");
            var body = $"{{\"Code\":\"OK\",\"Message\":\"OK\",\"Action\":\"{request.Action}\",\"PhoneNumbers\":\"{phone}\"}}";
            return new CommonResponse { HttpResponse = new HttpResponse { Content = Encoding.UTF8.GetBytes(body) } };
        }
    }
}
