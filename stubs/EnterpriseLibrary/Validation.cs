// Stand-in for Enterprise Library's Validation block (not served by NuGet): validator attributes
// with a Ruleset, checked by Validation.Validate for the rule sets asked for.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    public static class Validation
    {
        public static ValidationResults Validate<T>(T target, params string[] ruleSets)
        {
            ValidationResults results = new ValidationResults();
            // This stub reads only the validator attributes on the target's properties, whereas
            // Enterprise Library can also take rules from configuration.
            foreach (PropertyInfo property in target.GetType().GetProperties())
                foreach (Validators.ValidatorAttribute validator in property.GetCustomAttributes(typeof(Validators.ValidatorAttribute), true))
                    if (Array.IndexOf(ruleSets, validator.Ruleset) >= 0 && !validator.IsValid(property.GetValue(target, null)))
                        results.Add(property.Name + ": " + validator.MessageTemplate);
            return results;
        }
    }

    public class ValidationResults : List<string>
    {
        public bool IsValid
        {
            get { return Count == 0; }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class ValidatorAttribute : Attribute
    {
        public string Ruleset { get; set; }
        public string MessageTemplate { get; set; }
        public abstract bool IsValid(object value);
    }

    /// <summary>A string of lowerBound to upperBound characters; null is not valid.</summary>
    public class StringLengthValidatorAttribute : ValidatorAttribute
    {
        readonly int lowerBound, upperBound;

        public StringLengthValidatorAttribute(int lowerBound, int upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
            MessageTemplate = string.Format("must be {0} to {1} characters long", lowerBound, upperBound);
        }

        public override bool IsValid(object value)
        {
            string text = value as string;
            return text != null && text.Length >= lowerBound && text.Length <= upperBound;
        }
    }
}
