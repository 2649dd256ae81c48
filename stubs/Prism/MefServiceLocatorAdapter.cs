// Stand-in for Prism.Mef's MefServiceLocatorAdapter (Prism is not served): the ServiceLocator.Current that the
// bootstrapper sets, answering GetInstance<T>() from the MEF container.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Prism.Mef
{
    public class MefServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly CompositionContainer container;

        public MefServiceLocatorAdapter(CompositionContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            var contractName = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var export = container.GetExports(serviceType, null, contractName).FirstOrDefault();
            if (export == null)
            {
                throw new ActivationException("No part exports " + contractName + ".");
            }

            return export.Value;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return container.GetExports(serviceType, null, AttributedModelServices.GetContractName(serviceType))
                .Select(e => e.Value).ToList();
        }
    }
}
