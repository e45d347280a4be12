/*
 * Converts task variables into a config object and validates it before the sync starts. Validation
 * first checks that the raw variables convert without camel-case name resolution, then checks the
 * DataAnnotations rules on the config. A failure in either check logs a fail event and throws
 * StepFailedException with the ValidateParams step name.
 */
using System.ComponentModel.DataAnnotations;
using Agent.Plugins.K8sTopologySync.Models.Configs;
using Monq.Plugins.Abstractions.Extensions;

namespace Agent.Plugins.K8sTopologySync.Services.Implementation
{
    public class ConfigService : IConfigService
    {
        private readonly IEventLoggerSevice _logger;

        public ConfigService(IEventLoggerSevice logger)
        {
            _logger = logger;
        }

        public T ConvertToConfig<T>(IDictionary<string, object> variables) where T: ConfigBase, new()
        {
            return variables.ToObject<T>();
        }
        
        public async Task ValidateParams<T>(T config, IDictionary<string, object> variables) where T: ConfigBase, new()
        {
            var stepBeginAt = DateTime.Now;
            await _logger.SendLog(config, CommonLogEventGenerator.GetValidateParamsBeginEvent(config));
            
            // A conversion failure throws before the attribute checks run, so at most one fail
            // event is logged.
            await ValidateConversion(config, stepBeginAt, variables);
            await ValidateConfig(config, stepBeginAt);

            await _logger.SendLog(config, CommonLogEventGenerator.GetValidateParamsCompleteEvent(config, stepBeginAt));
        }
        
        private async Task ValidateConversion<T>(T config, DateTime stepBeginAt, IDictionary<string, object> variables) where T: ConfigBase, new()
        {
            // Converts again without the camel-case name resolver and discards the result; only
            // whether it throws matters. The exception message becomes a ValidationResult on the
            // member "conversionError".
            try
            {
                // Validating raw parameters
                variables.ToObject<T>(useCamelCasePropertyNameResolver: false);
            }
            catch (Exception e)
            {
                await _logger.SendLog(
                    config,
                    CommonLogEventGenerator.GetValidateParamsFailEvent(
                        config: config,
                        stepStartTime: stepBeginAt,
                        result: new ValidationResult(e.Message, new [] {"conversionError"})));

                throw new StepFailedException(PluginTaskStrategy.ValidateParams);
            }
        }

        private async Task ValidateConfig<T>(T config, DateTime stepBeginAt) where T: ConfigBase, new()
        {
            var context = new ValidationContext(config);
            var results = new List<ValidationResult>();

            // With validateAllProperties set to true, every validation attribute is checked, not
            // only Required, and all failures are logged together in one event.
            if (!Validator.TryValidateObject(config, context, results, true))
            {
                await _logger.SendLog(
                    config,
                    CommonLogEventGenerator.GetValidateParamsFailEvent(
                        config: config,
                        stepStartTime: stepBeginAt,
                        results: results));

                throw new StepFailedException(PluginTaskStrategy.ValidateParams);
            }
        }
    }
}
