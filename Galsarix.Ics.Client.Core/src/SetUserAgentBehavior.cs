/*
 * WCF endpoint behavior that adds itself as a client message inspector and puts a User-Agent HTTP
 * header on every outgoing request. A non-empty User-Agent that is already present is left
 * unchanged. Replies and the service side are not touched.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;

  using System.ServiceModel.Description;
  using System.ServiceModel.Channels;
  using System.ServiceModel.Dispatcher;

  public class SetUserAgentBehavior : IClientMessageInspector, IEndpointBehavior
  {
    const String UserAgentHttpHeader = "User-Agent";
    public String UserAgent { get; set; }

    public SetUserAgentBehavior(String userAgent)
    {
      this.UserAgent = userAgent;
    }

    public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
    {
      HttpRequestMessageProperty httpRequestMessage;
      object httpRequestMessageObject;

      // Reusing an existing HTTP property keeps any other headers already set on the message.
      if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out httpRequestMessageObject))
      {
        httpRequestMessage = httpRequestMessageObject as HttpRequestMessageProperty;
        // If the stored property is not an HttpRequestMessageProperty, the message goes out
        // without the header.
        if (httpRequestMessage != null && String.IsNullOrEmpty(httpRequestMessage.Headers[UserAgentHttpHeader]))
        {
          httpRequestMessage.Headers[UserAgentHttpHeader] = UserAgent;
        }
      }
      else
      {
        httpRequestMessage = new HttpRequestMessageProperty();
        httpRequestMessage.Headers.Add(UserAgentHttpHeader, UserAgent);
        request.Properties.Add(HttpRequestMessageProperty.Name, httpRequestMessage);
      }
      // No correlation state is returned because AfterReceiveReply does nothing with it.
      return null;
    }

    public void AfterReceiveReply(ref Message reply, object correlationState)
    {
    }

    public void Validate(ServiceEndpoint endpoint)
    {
    }

    public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
    {
    }

    /// <summary>
    /// The inspector is hooked in only here, so the behavior must be on the endpoint before the
    /// channel is opened.
    /// </summary>
    public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
    {
      clientRuntime.MessageInspectors.Add(this);
    }
  }
}
