/*
 * Describes what a runtime executor needs: the interface's id, version and type, and the
 * implementation's id, version, type and init parameters.
 */
using System;

namespace Taldaro.Engage.RuntimeExecution.Core
{
    internal interface RuntimeExecutorConfig
    {
        /// <summary>
        /// Interface Implementation Info
        /// </summary>
        String InterfaceId { get; }
        Version InterfaceVersion { get; }
        Type InterfaceType { get; }

        /// <summary>
        /// Implementation Type Info
        /// </summary>
        String ImplementationId { get; }
        Version ImplementationVersion { get; }
        Type ImplementationType { get; }
        object[] ImplementionInitParams { get; }
    }
}
