/*
 * Reports a single event to a remote HTTP endpoint as JSON, tagged with this machine's SMBIOS
 * UUID, its first IPv4 address and this assembly's version. SendEventAsync builds the message
 * through GetFinderMessage and posts it with SendMessage, which turns the HTTP status into true,
 * false or an exception. A delayed resend is scheduled only when SendMessage reports throttling.
 * GetSmBiosUuid reads the UUID from WMI and keeps it in the static deviceId field for later
 * messages. Send failures are logged instead of reaching the caller.
 */
using BelsaRen.Finder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using log4net;
using log4net.Config;
namespace Renlenia.Online.Installer.Finder
{
  public class FinderSender
  {
      private static readonly ILog Log = LogManager.GetLogger(typeof(FinderSender));

      /// <summary>
      /// 打电话给家，向服务器汇报数据
      /// </summary>
      public static void SendEventAsync(FinderEvent finderEvent, int retryCount = 0)
      {
          // The message is built outside the try, and GetFinderMessage catches its own errors, so
          // a partly filled message may still be sent.
          FinderMessage finderMessage = GetFinderMessage(finderEvent);

          try
          {
              bool needRetry;
              bool suc = SendMessage(finderMessage, out needRetry);

              if (!suc)
              {
                  // With RetryDelayMilliseconds at 1000 and MaxRetryCount at 3, resends wait 1000,
                  // 2000 and 3000 ms. A call arriving with retryCount 3 stops there.
                  if (needRetry && retryCount < MaxRetryCount)
                  {
                      // Only a 429 sets needRetry, so only that status sends again, at most
                      // MaxRetryCount times, each after a longer wait on the thread pool, with the
                      // message rebuilt from the same event each time.
                      Task.Delay(RetryDelayMilliseconds * (retryCount + 1)).ContinueWith(_ => SendEventAsync(finderEvent, retryCount + 1));
                  }
              }
          }
          catch (Exception e)
          {
              // Reached for network failures with no response, for unexpected status codes and for
              // a missing response. None of these is retried.
              Log.Warn("Failed to send finder message. [" + finderEvent?.EventName + "]", e);
          }
      }

      private static bool SendMessage(FinderMessage message, out bool needRetry)
      {
          // Cleared first so that only the 429 branch can report a retryable failure.
          needRetry = false;

          HttpWebRequest webRequest = WebRequest.Create(RequestUrl) as HttpWebRequest;
          if (webRequest == null)
          {
              throw new InvalidOperationException(
                  "WebRequest create from http://mcs.snssdk.com/v2/event/json is not HttpWebRequest");
          }

          HttpWebResponse httpWebResponse;
          // Serialized before the try so the 400 branch can log the exact body that was sent.
          string requestJson = JsonConvert.SerializeObject(message);
          try
          {


              webRequest.Method = Method;
              webRequest.ContentType = ContentType;
              webRequest.Headers.Add(AppKeyHeaderName, AppKeyHeaderValue);
              using (Stream requestStream = webRequest.GetRequestStream())
              {
                  // Disposing the writer flushes the JSON and closes the request stream, which has
                  // to happen before GetResponse.
                  using (StreamWriter streamWriter = new StreamWriter(requestStream))
                  {
                      streamWriter.Write(requestJson);
                  }
              }

              httpWebResponse = webRequest.GetResponse() as HttpWebResponse;


          }
          catch (WebException e)
          {
              // Error statuses arrive as a WebException. When a response is attached, it is
              // handled like any other so its code reaches the switch. Failures with no response
              // are rethrown.
              HttpWebResponse webResponse = e.Response as HttpWebResponse;
              if (webResponse != null)
              {
                  httpWebResponse = webResponse;
              }
              else
              {
                  throw;
              }
          }
          if (httpWebResponse == null)
          {
              throw new Exception("Get finder HttpWebResponse failed");
          }

          // The status is read before the using block, so the response is disposed once the chosen
          // branch returns or throws.
          int responseCode = (int)httpWebResponse.StatusCode;
          using (httpWebResponse)
          switch (responseCode)
          {
              case 200:
                  // A 200 status alone is not success; the body must also confirm it.
                  return GetResponseResult(httpWebResponse);

              case 400:
                  Log.Info("Finder request malformed. " + Environment.NewLine + " Request Json : " + requestJson);
                  return false;

              case 413:
                  Log.Info(string.Format("Too many finder events {0}", message.Events.Count));
                  return false;

              case 429:
                  needRetry = true;
                  Log.Info("Too many finder requests");
                  return false;

              case 503:
                  Log.Info("Finder sever error");
                  return false;

              default:
                  // Any other code, such as 500, throws and ends in SendEventAsync's catch without
                  // a retry.
                  throw new Exception(string.Format("Unknown finder response code : {0}",responseCode));
          }
      }

      private static bool GetResponseResult(WebResponse response)
      {
          using (Stream responseStream = response.GetResponseStream())
          {
              using (StreamReader streamReader = new StreamReader(responseStream))
              {
                  // A missing Message gives null and so false. The comparison ignores case, so
                  // "Success" also counts.
                  bool? result = JsonConvert.DeserializeObject<FinderResponse>(streamReader.ReadToEnd()).Message?.Equals(ResponseMessageSuccess, StringComparison.OrdinalIgnoreCase);
                  return (result.HasValue && result.Value);
              }
          }
      }

      private static FinderMessage GetFinderMessage(FinderEvent finderEvent)
      {
          FinderMessage message = new FinderMessage();
          try
          {
              message.User = new FinderUser(GetSmBiosUuid());
              message.Header = new FinderHeader(Assembly.GetExecutingAssembly().GetName().Version.ToString(3), GetIpAddress());
              message.Events = new List<FinderEvent>()
              {
                  finderEvent
              };


          }
          catch (Exception e)
          {
              // The partly filled message is still returned, for example with User set but Header
              // or Events left unset.
              Log.Warn("Failed to create finder message.[" + finderEvent.EventName + "]", e);
          }
          return message;
      }

      private static string GetIpAddress()
      {
          try
          {
              // Resolves the machine's own name and takes the first IPv4 entry, skipping IPv6
              // entries. No match or a lookup error gives an empty string.
              foreach (var address in Dns.GetHostEntry(Environment.MachineName).AddressList)
              {
                  if (address.AddressFamily == AddressFamily.InterNetwork)
                  {
                      return address.ToString();
                  }
              }
          }
          catch (Exception e)
          {
              Log.Warn("Failed to get ip address", e);
          }
          return string.Empty;
      }

      public static string GetSmBiosUuid()
      {
          try
          {
              // The cached value, whether a real UUID or the fallback, is returned directly, so a
              // completed lookup is not repeated.
              if (!string.IsNullOrEmpty(deviceId))
              {
                  return deviceId;
              }
              using (ManagementClass systemProduct = new ManagementClass(UuidCategory))
              {
                  foreach (ManagementBaseObject managementBaseObject in systemProduct.GetInstances())
                  {
                      using (managementBaseObject)
                      {
                          // The first instance with a non-empty UUID wins and is cached.
                          string uuid = managementBaseObject[UuidProperty] as string;
                          if (!string.IsNullOrEmpty(uuid))
                          {
                              return deviceId = uuid;
                          }
                      }
                  }
              }
          }
          catch (Exception e)
          {
              Log.Info("Unable to read smBIOS UUID", e);
          }
          // Reached when WMI fails or no instance has a UUID. The fallback is cached too, so the
          // lookup is not tried again.
          return deviceId = EmptySmBiosUuid;
      }



      private const string RequestUrl = "http://mcs.snssdk.com/v2/event/json";
      private const string Method = "POST";
      private const int MaxRetryCount = 3;
      private const int RetryDelayMilliseconds = 1000;
      private const string ContentType = "application/json";

      private const string AppKeyHeaderName = "X-MCS-AppKey";
      private const string AppKeyHeaderValue = "YOUR_APP_KEY";



      private const string ResponseMessageSuccess = "success";
      private const string UuidCategory = "Win32_ComputerSystemProduct";
      private const string UuidProperty = "UUID";
      private const string EmptySmBiosUuid = "00000000-0000-0000-0000-000000000000";
      /// <summary>
      /// Shared by all calls; it stays null until GetSmBiosUuid first completes.
      /// </summary>
      private static string deviceId;
  }
}
