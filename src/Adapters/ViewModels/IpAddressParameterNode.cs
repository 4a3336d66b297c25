/*
 * Checks that a prepared IP address parameter holds dotted four-part IPv4 text.
 */
using System.Net;
using System.Net.Sockets;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

public class IpAddressParameterNode : ParameterBaseNode<IpAddressParameter, string>
{
   public IpAddressParameterNode(IpAddressParameter parameter) : base(parameter)
   {
   }

   public string? DesiredView
   {
      get
      {
         return _parameter.DesiredView;
      }
   }

   public override string? ErrorMessage => _errorMessage;

   public override bool IsValid()
   {
      // Cleared first so a message from an earlier failed check does not survive a passing one.
      _errorMessage = null;

      // Unprepared or empty values count as valid.
      if (!IsPrepared)
      {
         return true;
      }

      string? value = PreparedValue as string;

      if (string.IsNullOrEmpty(value))
      {
         return true;
      }

      if (value.Any(char.IsWhiteSpace))
      {
         _errorMessage = ValidationMessages.InvalidFormat;
         return false;
      }

      if (!IPAddress.TryParse(value, out IPAddress? _) ||
          IPAddress.TryParse(value, out IPAddress? parsed) && parsed.AddressFamily != AddressFamily.InterNetwork ||
          value.Count(c => c == '.') != 3)
      {

         _errorMessage = ValidationMessages.InvalidFormat;
         return false;
      }


      return true;
   }
}
