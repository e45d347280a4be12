/*
 * Adds a list of nested results, filled through AddResult, to a ValidationResult.
 * ValidateObjectAttribute returns one of these per failing member, holding each failure of that
 * member's own object. Results exposes the live list, so later additions show through it.
 */
using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.ValidationAttributes
{
    public class CompositeValidationResult : ValidationResult
    {
        public IEnumerable<ValidationResult> Results
        {
            get
            {
                return _results;
            }
        }

        private readonly List<ValidationResult> _results = new();

        public CompositeValidationResult(string errorMessage) : base(errorMessage)
        {
        }

        public CompositeValidationResult(string errorMessage, IEnumerable<string> memberNames) : base(errorMessage, memberNames)
        {
        }

        protected CompositeValidationResult(ValidationResult validationResult) : base(validationResult)
        {
        }

        public void AddResult(ValidationResult validationResult)
        {
            _results.Add(validationResult);
        }
    }
}
