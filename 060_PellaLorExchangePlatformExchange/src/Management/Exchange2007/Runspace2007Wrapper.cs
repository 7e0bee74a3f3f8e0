/*
 * Runs one command against a runspace object that is reached only through reflection. The static
 * constructor makes sure the automation assembly is loaded before any member is used.
 * InvokeCommand then opens a pipeline, adds the command, invokes it and reads the pipeline's error
 * reader. Any queued errors are turned into one exception rather than returning partial results.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;
using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    internal sealed class Runspace2007Wrapper : RunspaceWrapper, ICommandInvoker<CommandWrapper>
    {
        static Runspace2007Wrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal Runspace2007Wrapper(Object wrappedObject)
            : base(wrappedObject)
        {
        }
        
        /// <summary>
        /// Resolves the parameterless CreatePipeline on the wrapped runspace and wraps the new
        /// pipeline it returns.
        /// </summary>
        private PipelineWrapper CreatePipeline()
        {
            MethodInfo mi = GetMethodInfo("CreatePipeline", Type.EmptyTypes);
            return new PipelineWrapper(Invoke(mi));
        }

        public CommandWrapper CreateCommand(String command)
        {
            return new CommandWrapper(command);
        }

        public Collection<PSObjectWrapper> InvokeCommand(CommandWrapper command)
        {
            // The pipeline is disposed when the block ends, whether the call returns or throws.
            using (PipelineWrapper pipelineWrapper = CreatePipeline())
            {
                pipelineWrapper.Commands.Add(command);
                Collection<PSObjectWrapper> objects = pipelineWrapper.Invoke();

                PipelineReaderWrapper pipelineReader = pipelineWrapper.Error;
                if (pipelineReader != null && pipelineReader.Count != 0)
                {
                    StringBuilder sb = new StringBuilder(512);
                    sb.Append("Runspace2007.InvokeCommand() failed");

                    // For example, two errors give "Runspace2007.InvokeCommand() failed ; first ;
                    // second", and any output already collected is discarded by the throw.
                    foreach (Object error in pipelineReader.ReadToEnd())
                    {
                        sb.Append(" ; ");
                        sb.Append(error.ToString());
                    }

                    throw new Exception(sb.ToString());
                }

                return objects;
            }
        }
    }
}
