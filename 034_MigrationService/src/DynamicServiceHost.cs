/*
 * WCF service host that, while its configuration is applied, adds a base address built from an
 * app-setting format string and a loopback port the OS reports free. StartHost opens the host and,
 * only after success, attaches RestartWhenFault to Faulted; StopHost closes or aborts and detaches
 * it. On a fault the handler tears this host down and starts a new host of the same singleton
 * instance or service type, which picks a port again.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using NLog;

/// <summary>
/// Service host that binds its base address to a free loopback port at configuration time and
/// starts a new host of its service after a fault.
/// </summary>
public sealed class DynamicServiceHost : ServiceHost
{
    #region Constructors

    private Type _serviceType;

    public DynamicServiceHost(Type serviceType) : base(serviceType)
    {
        SetServiceType(serviceType);
    }

    public DynamicServiceHost(Type[] serviceTypes) : base(serviceTypes)
    {
        // Only the first type is recorded, so a restart hosts just that type.
        SetServiceType(serviceTypes[0]);
    }

    public DynamicServiceHost(object singletonInstance) : base(singletonInstance)
    {
        SetServiceType(singletonInstance.GetType());
    }

    #endregion


    #region Members

    private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

    public Type GetServiceType()
    {
        return _serviceType;
    }

    private void SetServiceType(Type serviceType)
    {
        _serviceType = serviceType;
    }

    public void StartHost()
    {

        try
        {
            this.Open();
            Logger.Info("{ServiceType} is successfully started @{Address}", this.Description.Name,
                this.Description.Endpoints[0].Address);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Service start exception");
            throw;
        }

        // Subscribing after Open means a failed open rethrows with no restart handler attached.
        this.Faulted += RestartWhenFault;
    }

    public void StopHost()
    {

        try
        {
            // A closed or faulted host cannot be closed gracefully, so it is aborted instead.
            if (this.State != CommunicationState.Closed
                && this.State != CommunicationState.Faulted)
            {
                this.Close();
            }
            else
            {
                this.Abort();
            }


        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Service close exception");
            throw;
        }

        this.Faulted -= RestartWhenFault;
    }


    protected override void ApplyConfiguration()
    {
        // The base address is added before the base class loads the configured service
        // description.
        ReplaceConfiguratedPortWithFreePort();
        base.ApplyConfiguration();
    }


    private void ReplaceConfiguratedPortWithFreePort()
    {

        string baseAddressConfig = ConfigurationManager.AppSettings["ObbeNo.EndPoint"];

        if (!string.IsNullOrEmpty(baseAddressConfig))
        {
            int port = GetFreePort();

            Uri baseAddress = new Uri(string.Format(baseAddressConfig, port));
            this.AddBaseAddress(baseAddress);
        }
    }


    private int GetFreePort()
    {
        // Port 0 makes the OS pick a free port; the listener is stopped at once so the host can
        // bind it.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }


    private void RestartWhenFault(object sender, EventArgs e)
    {
        // The host is faulted here, so this aborts it and detaches the handler.
        this.StopHost();
        // A faulted host cannot be opened again, so a new host of the same service takes its place.
        (SingletonInstance != null ? new DynamicServiceHost(SingletonInstance) : new DynamicServiceHost(_serviceType)).StartHost();
    }

    #endregion
}
