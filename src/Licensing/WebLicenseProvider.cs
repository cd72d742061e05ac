/*
 * Answers license queries by reporting every feature as active. No license data is read, and the
 * keys and the useCache flag do not change the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Dependencies;
using Framework.Web.Types.Licensing;

namespace Hmi.Web.Licensing
{
    [FactoryProductionTarget(typeof(IWebLicenseProvider))]
    public class WebLicenseProvider : IWebLicenseProvider
    {
        /// <summary>
        /// Forwards with useCache set to true.
        /// </summary>
        public IList<bool> AreFeaturesActive(IList<string> featureKeys)
        {
            return AreFeaturesActive(featureKeys, true);
        }

        public IList<bool> AreFeaturesActive(IList<string> featureKeys, bool useCache)
        {
            // Only the list itself is checked. The result has one true per key, so three keys give
            // [true, true, true] and an empty list gives an empty result.
            if (featureKeys == null)
            {
                throw new ArgumentNullException("featureKeys");
            }

            // All features are active.
            return Enumerable.Repeat(true, featureKeys.Count).ToList();
        }

        public bool IsFeatureActive(string featureKey)
        {
            // All features are active.
            return true;
        }

        public bool IsFeatureActive(string featureKey, bool useCache)
        {
            // All features are active.
            return true;
        }
    }
}
