using System;

namespace PellaLor.Common.Reflection
{
    /// <summary>
    /// Has a return value, plus two out-parameters; used by the SynchroniousInvoke overloads whose
    /// delegate ends in two out-parameters.
    /// </summary>
    public sealed class SynchroniousStateObject<TRETVAL, OUTPARAM1, OUTPARAM2> : SynchroniousStateObjectBase<TRETVAL, OUTPARAM1, OUTPARAM2>
    {
        /// <summary>
        /// Both parameters are out-parameters. The constraints bind them to the state object's out
        /// types, so EndInvoke can fill OutParam1 and OutParam2 directly.
        /// </summary>
        public void EndInvoke_2Param<PARAM1, PARAM2>(IAsyncResult ar) where PARAM1 : OUTPARAM1 where PARAM2 : OUTPARAM2
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam<OUTPARAM1, OUTPARAM2, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, out OutParam2, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_3Param<PARAM1, PARAM2, PARAM3>(IAsyncResult ar) where PARAM2 : OUTPARAM1 where PARAM3 : OUTPARAM2
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam2<PARAM1, OUTPARAM1, OUTPARAM2, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, out OutParam2, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>(IAsyncResult ar) where PARAM3 : OUTPARAM1 where PARAM4 : OUTPARAM2
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam2<PARAM1, PARAM2, OUTPARAM1, OUTPARAM2, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, out OutParam2, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>(IAsyncResult ar) where PARAM4 : OUTPARAM1 where PARAM5 : OUTPARAM2
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam2<PARAM1, PARAM2, PARAM3, OUTPARAM1, OUTPARAM2, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, out OutParam2, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }
    }
}
