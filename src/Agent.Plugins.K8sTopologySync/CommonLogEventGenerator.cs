/*
 * Builds the LogEvent records written around a plugin task run and around each of its steps. Every
 * method returns a new event with its own new dictionary of extra fields, so no state is shared
 * between calls. A caller records the start time when a task or step begins and emits the matching
 * Begin event. It later passes that same start time to the Complete, Fail or Exception event,
 * which derives the elapsed milliseconds from the current local time. Task-level events pass a
 * TaskStepState to the LogEvent constructor and use ScriptType.Script. Step-level events use
 * ScriptType.Step, carry the state in "message", and take "stepName" with nameof from the
 * PluginTaskStrategy member.
 */
using System.ComponentModel.DataAnnotations;
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Events;
using Agent.Plugins.K8sTopologySync.ValidationAttributes;
namespace Agent.Plugins.K8sTopologySync;

/// <summary>
/// Формирует и возвращает объекты LogEvent для типовых используемых случаев.
/// </summary>
public static class CommonLogEventGenerator
{
    /// <summary>
    /// The task begin event is built from config alone and carries no extra fields, so no
    /// dictionary is created for it.
    /// </summary>
    public static LogEvent GetTaskBeginEvent(  ILogEventConfig config, IDictionary<string, object> configVariables) =>
        new (config, TaskStepState.Begin ) { Level = LogLevel.Info, Type = ScriptType.Script };

    /// <summary>
    /// Elapsed time is DateTime.Now minus taskStartTime, rounded with Math.Round's default to-even
    /// rule and stored as a double; for example, a start 1500.5 ms ago gives 1500 and 1501.5 ms ago
    /// gives 1502.
    /// </summary>
    public static LogEvent GetTaskFailEvent(  ILogEventConfig config, DateTime taskStartTime) =>
        new (config, TaskStepState.End ) { Level = LogLevel.Error, Type = ScriptType.Script, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "scriptTimeElapsedMs", Math.Round((DateTime.Now - taskStartTime).TotalMilliseconds) } } };

    /// <summary>
    /// Fields are identical to the failure event except for Level, so success and failure are told
    /// apart by Info versus Error alone.
    /// </summary>
    public static LogEvent GetTaskCompleteEvent(  ILogEventConfig config, DateTime taskStartTime) =>
        new (config, TaskStepState.End ) { Level = LogLevel.Info, Type = ScriptType.Script, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "scriptTimeElapsedMs", Math.Round((DateTime.Now - taskStartTime).TotalMilliseconds) } } };



    /// <summary>
    /// Step begin events carry no timing field, since the step has only just started.
    /// </summary>
    public static LogEvent GetValidateParamsBeginEvent(  ILogEventConfig config) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.ValidateParams) } } };

    /// <summary>
    /// stepStartTime should be the value taken when the begin event was emitted; a start time later
    /// than now yields a negative stepTimeElapsedMs.
    /// </summary>
    public static LogEvent GetValidateParamsCompleteEvent(  ILogEventConfig config, DateTime stepStartTime) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.ValidateParams) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) } } };

    /// <summary>
    /// Wraps the single result in a one-item list so both overloads share the flattening logic
    /// below.
    /// </summary>
    public static LogEvent GetValidateParamsFailEvent(  ILogEventConfig config, DateTime stepStartTime, ValidationResult result) => GetValidateParamsFailEvent(config, stepStartTime, new List<ValidationResult> { result });

    public static LogEvent GetValidateParamsFailEvent(  ILogEventConfig config, DateTime stepStartTime, List<ValidationResult> results)
    {
        // The base fields are added first, so a member name equal to "message", "stepName" or
        // "stepTimeElapsedMs" collides with them in the loops below.
        LogEvent result = new(config) { Level = LogLevel.Error, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.ValidateParams) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) } } };

        foreach (ValidationResult res in results)
        {
            // Each member name of a result becomes its own key with that result's ErrorMessage as
            // value; a result with no member names contributes nothing.
            foreach (string item in res.MemberNames)
            {
                // Dictionary.Add throws ArgumentException on a key already present, so two results
                // naming the same member, at either level, end the method with an exception
                // instead of an event.
                result.AdditinalMessages.Add(item, res.ErrorMessage);
            }

            // A composite result adds its own members first and then its children's; only one
            // level of children is walked, so results nested inside a child composite are not
            // added.
            if (res is CompositeValidationResult compositeResult)
            {
                foreach (ValidationResult r in compositeResult.Results)
                {
                    foreach (string item in r.MemberNames)
                    {
                        result.AdditinalMessages.Add(item, r.ErrorMessage);
                    }
                }
            }
        }

        return result;
    }

    public static LogEvent GetResourcesBeginEvent(  ILogEventConfig config) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.GetResources) } } };

    /// <summary>
    /// totalCount is stored as given under "resourcesCount" alongside the usual end-of-step fields.
    /// </summary>
    public static LogEvent GetResourcesCompleteEvent(  ILogEventConfig config, DateTime stepStartTime, int totalCount) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.GetResources) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) }, { "resourcesCount", totalCount } } };

    /// <summary>
    /// Here "message" holds the exception text instead of the step state, so this event cannot be
    /// recognised as an end event by that field.
    /// </summary>
    public static LogEvent GetResourcesExceptionEvent(  ILogEventConfig config, DateTime stepStartTime, string exceptionMessage) =>
        new (config) { Level = LogLevel.Error, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", exceptionMessage }, { "stepName", nameof(PluginTaskStrategy.GetResources) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) } } };

    /// <summary>
    /// The level comes from the caller, so the same end-of-step shape can be logged at whatever
    /// severity the caller chooses.
    /// </summary>
    public static LogEvent GetResourcesFailEvent(  ILogEventConfig config, DateTime stepStartTime, LogLevel loglevel) =>
        new (config) { Level = loglevel, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.GetResources) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) } } };

    public static LogEvent GetPrepareEventsBeginEvent(  ILogEventConfig config) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.PrepareEvents) } } };

    /// <summary>
    /// Both counts are recorded as given; nothing here checks them against each other or against
    /// the resource count.
    /// </summary>
    public static LogEvent GetPrepareEventsCompleteEvent(  ILogEventConfig config, DateTime stepStartTime, int eventsMissingCount, int eventsExistingCount) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.PrepareEvents) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) }, { "eventsMissingCount", eventsMissingCount }, { "eventsExistingCount", eventsExistingCount } } };

    public static LogEvent GetSendEventsBeginEvent(  ILogEventConfig config) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.SendEvents) } } };

    public static LogEvent GetSendEventsCompleteEvent(  ILogEventConfig config, DateTime stepStartTime) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.SendEvents) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) } } };

    /// <summary>
    /// The first attempt is always numbered 1 and carries no interval, since no wait precedes it.
    /// </summary>
    public static LogEvent GetFirstTryBeginEvent(  ILogEventConfig config, int syncRetryMaxCount) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.ManageRetry) }, { "syncRetryMaxCount", syncRetryMaxCount }, { "syncRetryNumber", 1 } } };

    /// <summary>
    /// Unlike the first-try event, this one also records syncRetryIntervalSec; the retry number is
    /// stored exactly as the caller passes it.
    /// </summary>
    public static LogEvent GetRetryBeginEvent(  ILogEventConfig config, int syncRetryNumber, int syncRetryMaxCount, int syncRetryIntervalSec) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.ManageRetry) }, { "syncRetryMaxCount", syncRetryMaxCount }, { "syncRetryNumber", syncRetryNumber }, { "syncRetryIntervalSec", syncRetryIntervalSec } } };

    public static LogEvent GetRetryCompleteEvent(  ILogEventConfig config, DateTime stepStartTime) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.ManageRetry) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) } } };

    /// <summary>
    /// Internal, unlike the other methods, so only code in this assembly can call it; resourceKind
    /// is stored under "resourceKind".
    /// </summary>
    internal static LogEvent GetResourceVersionBeginEvent( ILogEventConfig config, string resourceKind) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.Begin }, { "stepName", nameof(PluginTaskStrategy.GetResourceVersion) }, { "resourceKind", resourceKind } } };

    /// <summary>
    /// version is stored as given, null included, since the dictionary accepts null values.
    /// </summary>
    internal static LogEvent GetResourceVersionCompleteEvent( ILogEventConfig config, DateTime stepStartTime, string resourceKind, string version) =>
        new (config) { Level = LogLevel.Debug, Type = ScriptType.Step, AdditinalMessages = new Dictionary<string, object> { { "message", TaskStepState.End }, { "stepName", nameof(PluginTaskStrategy.GetResourceVersion) }, { "stepTimeElapsedMs", Math.Round((DateTime.Now - stepStartTime).TotalMilliseconds) }, { "resourceKind", resourceKind }, { "version", version } } };
}
