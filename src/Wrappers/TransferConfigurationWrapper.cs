/*
 * Wraps a COM configuration object so it can be passed around as a shareable configuration, which
 * hands the same object back untyped.
 */
using Melmedex.Study.Core.CfgMgmt.Contracts;
using AnsModelManager.Adapter.Configuration.COM;

namespace Melmedex.Modeling.Core.Wrappers
{
    public class TransferConfigurationWrapper : IProvideShareableConfiguration
    {
        private IAnsConfigurationCOM _configuration;

        public TransferConfigurationWrapper(IAnsConfigurationCOM configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Returns the exact object given to the constructor, null included, so callers must cast
        /// it back to its COM interface.
        /// </summary>
        public object Configuration 
        { 
            get
            {
                return _configuration;
            }
        }

    }
}
