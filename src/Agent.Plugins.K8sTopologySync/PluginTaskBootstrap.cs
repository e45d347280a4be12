using Agent.Plugins.K8sTopologySync.HttpServices;
using Agent.Plugins.K8sTopologySync.HttpServices.Implementation;
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Services;
using Agent.Plugins.K8sTopologySync.Services.Implementation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Monq.Plugins.Abstractions;
using Monq.Plugins.Abstractions.Models;
namespace Agent.Plugins.K8sTopologySync;

/// <summary>
/// Класс, используемый для добавления в контейнер инверсии зависимостей (далее по тексту IoC-контейнер) 
/// пользовательских классов <see cref="IPluginTaskStrategy"/> и тех классов, которые наследует класс-стратегия, если таковые есть.
/// </summary>
public class PluginTaskBootstrap : IPluginTaskBootstrap
{
    /// <summary>
    /// Название плагина.
    ///<para>
    /// Используется для отображения на фронте. Для основного агента используется как в качестве информации, так и в качестве суффикса в названии логов.
    ///</para>
    /// </summary>
    private static string Name => "K8s Topology Sync";

    /// <summary>
    /// Команда плагина.
    /// <para>
    /// Используется для формирования url запросов к плагинам на стороне агента - POST /plugin/{Command}/task/execute, POST /plugin/{Command}/task/abort, GET /plugin/{Command}/health.
    /// Используется для сопоставления плагинов и их воркеров на стороне агента.
    /// </para>
    /// <para>
    /// Допускаются только маленькие латинские буквы, цифры, дефис и нижнее подчеркивание.
    /// </para>
    /// </summary>
    private static string Command => "k8sTopologySync";

    /// <summary>
    /// Описание плагина. Включает в себя название, команду и стратегию выполнения плагина.
    /// </summary>
    public PluginTask PluginTask => new (Name, Command, typeof(PluginTaskStrategy));

    /// <summary>
    /// Регистрация <see cref="IPluginTaskStrategy"/> в IoC-контейнере.
    /// Сюда добавляются все классы, которые наследуют <see cref="IPluginTaskStrategy"/>,
    /// а затем и классы, необходимые в их конструкторе.
    /// Данные классы будут внедрены через конструктор в класс, для которого они являются компонентами.
    /// </summary>
    public void RegisterServiceProvider( IServiceCollection services,  IConfiguration configuration)
    {
        // Transient means each resolution gets a new strategy. The scoped services below are
        // shared by every resolution within the same scope.
        _ = services.AddTransient<PluginTaskStrategy>();
        _ = services.AddScoped<IStreamDataCollectorApiHttpService, StreamDataCollectorApiHttpService>();
        _ = services.AddScoped<IK8sHttpService, K8sHttpService>();
        _ = services.AddScoped<IConfigService, ConfigService>();
        _ = services.AddScoped<IResourceService, ResourceService>();
        // This is the only cache registration, so every IResourceCacheService consumer receives
        // the SQLite-backed implementation.
        _ = services.AddScoped<IResourceCacheService, SqliteResourceCacheService>();
        _ = services.AddScoped<IResourceEventSender, ResourceEventSender>();
        // The logger's generic argument is fixed to PluginTaskStrategy regardless of which service
        // requests it.
        _ = services.AddScoped<IEventLoggerSevice, EventLoggerSevice<PluginTaskStrategy>>();
        // Settings is bound to the whole configuration passed in, not to a named section, so its
        // properties match top-level keys. Consumers read it through the options interfaces.
        _ = services.Configure<Settings>(configuration);
    }
}
