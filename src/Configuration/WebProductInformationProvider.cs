using Framework.Dependencies;
using Framework.Web.Types.Configuration;

namespace Hmi.Web.Configuration
{
    [FactoryProductionTarget(typeof(IWebProductInformationProvider))]
    public class WebProductInformationProvider : IWebProductInformationProvider
    {
        #region IProductInformationProvider implementation

        public ProductInformation GetProductInformation()
        {
            // A new object is built on each call, so a caller that changes the result does not
            // affect later calls.
            return new ProductInformation
            {
                ProductDisplayName = "Power Operation",
                ProductCopyrightInformation = "Copyright © 2019. All Rights Reserved.",
                CustomerInformationLine1 = "",
                CustomerInformationLine2 = ""
            };
        }

        #endregion
    }
}
