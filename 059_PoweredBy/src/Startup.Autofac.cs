/*
 * Builds the application's Autofac container from these parts, in order: modules from
 * settings.configurations.json, a data module from one of two JSON files chosen by the configured
 * database provider, AutoMapper profiles from this assembly, and the localization provider. The
 * caller's callback runs last, before Build, so it can add registrations or override earlier ones.
 * GetServiceFactory resolves through MVC's current DependencyResolver, not through the container
 * built here.
 */
using System;
using System.Web.Mvc;
using Autofac;
using Autofac.Configuration;
using AutoMapper.Contrib.Autofac.DependencyInjection;
using mireza.Common.Utils;
using Microsoft.Extensions.Configuration;
using PoweredBy.Localization;

internal sealed class ContainerBootstrap
{
    public static IContainer CreateContainer(Action<ContainerBuilder> container)
    {
        var growingConfiguration = new ConfigurationBuilder()
            .AddJsonFile("settings.configurations.json")
            .Build();
        var configurationModule = new ConfigurationModule(growingConfiguration);

        var dataConfigurationBuilder = new ConfigurationBuilder();

        // The InMemoryNoSql provider reads settings.InMemoryNoSQL.json; any other provider reads
        // settings.data.json.
        if (ConfigurationDatabaseProvider.GetDatabaseProvider() == mireza.Common.DatabaseProvider.InMemoryNoSql)
        {
            dataConfigurationBuilder.AddJsonFile("settings.InMemoryNoSQL.json");
        }
        else
        {
            dataConfigurationBuilder.AddJsonFile("settings.data.json");
        }

        var dataConfigurationModule = new ConfigurationModule(dataConfigurationBuilder.Build());


        var builder = new ContainerBuilder();
        builder.RegisterModule(configurationModule);
        builder.RegisterModule(dataConfigurationModule);

        builder.RegisterAutoMapper(typeof(ContainerBootstrap).Assembly);

        builder.RegisterType<ResourceLocalizationProvider>().As<ILocalizationProvider>();

        // A null callback is skipped, and the container is built from the standard registrations
        // alone.
        container?.Invoke(builder);
        var autofacContainer = builder.Build();
        if (autofacContainer == null)
        {
            throw new ArgumentException("Container не может быть null");
        }

        return autofacContainer;
    }

    public Func<T> GetServiceFactory<T>()
    {
        // Resolution is deferred to each call of the delegate, so it uses whichever resolver is
        // current at that time.
        return () => DependencyResolver.Current.GetService<T>();
    }
}
