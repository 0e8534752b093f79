/*
 * RP1210 adapter settings that add an IP address and an SSL flag to the inherited bus settings.
 * All constructors but the copy constructor set UseSsl to true. The useSsl overload gets true from
 * the three-argument constructor and then overrides it. The copy constructor, used by Clone,
 * copies IpAddress and UseSsl only when the source is this same type, and otherwise leaves them
 * null and false. GetRp1210ConnectParameters appends the address and SSL entries to the base
 * parameters.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.GenericRp1210;

namespace Torronix.Vocom2Rp1210Client
{
  public class Vocom2Rp1210ClienAdapterSettings : Rp1210BAdapterSettings, IRp1210Settings
  {
    public IPAddress IpAddress { get; }
    public bool UseSsl { get; }

    /// <summary>
    /// Passes 500000 to the base where the other overloads pass busSpeed.
    /// </summary>
    public Vocom2Rp1210ClienAdapterSettings(string ipAddress) : base(500000)
    {
      IpAddress = new IPAddress(ipAddress);
      UseSsl = true;
    }

    public Vocom2Rp1210ClienAdapterSettings(string ipAddress, uint busSpeed) : base(busSpeed)
    {
      IpAddress = new IPAddress(ipAddress);
      UseSsl = true;
    }

    public Vocom2Rp1210ClienAdapterSettings(string ipAddress, uint busSpeed, int txBufSize, int rxBufSize) : base(busSpeed, txBufSize, rxBufSize)
    {
      IpAddress = new IPAddress(ipAddress);
      UseSsl = true;
    }

    public Vocom2Rp1210ClienAdapterSettings(string ipAddress, uint busSpeed, bool setAllFiltersToPass) : base(busSpeed, setAllFiltersToPass)
    {
      IpAddress = new IPAddress(ipAddress);
      UseSsl = true;
    }

    public Vocom2Rp1210ClienAdapterSettings(string ipAddress, uint busSpeed, bool setAllFiltersToPass, bool useSsl) : this(ipAddress, busSpeed, setAllFiltersToPass)
    {
      UseSsl = useSsl;
    }

    public Vocom2Rp1210ClienAdapterSettings(string ipAddress, uint busSpeed, bool setAllFiltersToPass, bool inclusiveFiltering, bool echoOn) : base(busSpeed, setAllFiltersToPass, inclusiveFiltering, echoOn)
    {
      IpAddress = new IPAddress(ipAddress);
      UseSsl = true;
    }

    public Vocom2Rp1210ClienAdapterSettings(string ipAddress, uint busSpeed, bool setAllFiltersToPass, bool inclusiveFiltering, bool echoOn, int txBufSize, int rxBufSize) : base(busSpeed, setAllFiltersToPass, inclusiveFiltering, echoOn, txBufSize, rxBufSize)
    {
      IpAddress = new IPAddress(ipAddress);
      UseSsl = true;
    }

    /// <summary>
    /// A plain base settings object leaves IpAddress null and UseSsl false. The address is rebuilt
    /// from its string form, so the copy holds its own IPAddress instance.
    /// </summary>
    public Vocom2Rp1210ClienAdapterSettings(Rp1210BAdapterSettings other) : base(other)
    {
      if (other is Vocom2Rp1210ClienAdapterSettings vocom2Rp1210ClienAdapterSettings)
      {
        IpAddress = new IPAddress(vocom2Rp1210ClienAdapterSettings.IpAddress.ToString());
        UseSsl = vocom2Rp1210ClienAdapterSettings.UseSsl;
      }
    }

    public override IAdapterSettings Clone()
    {
      return new Vocom2Rp1210ClienAdapterSettings(this);
    }

    /// <summary>
    /// Appends two entries after the inherited ones: the address text under
    /// "Transport=TCPIPAddress", and "True" or "False" under "UseSSL".
    /// </summary>
    internal override List<Rp1210ConnectParameter> GetRp1210ConnectParameters(IProtocol protocol)
    {
      var connectParameters = base.GetRp1210ConnectParameters(protocol);

      connectParameters.Add(new Rp1210ConnectParameter("Transport=TCPIPAddress", IpAddress.ToString()));
      connectParameters.Add(new Rp1210ConnectParameter("UseSSL", UseSsl.ToString()));
      return connectParameters;
    }


    List<Rp1210ConnectParameter> IRp1210Settings.GetRp1210ConnectParameters(IProtocol protocol)
    {
      // We -may- be getting a Rp1210BAdapterSettings from another app/assembly -- so we have to explicitly declare which version we want; 
      // otherwise we'll call ourselves = Infinite recursion!
      return ((Rp1210AdapterSettingsBase)this).GetRp1210ConnectParameters(protocol);
    }
  }
}
