/*
 * Three fixed-value choices: forward step, rearward step, or no step.
 */
using System;


namespace PellaLor.Enterprise.Web.Controls.Statistics.Graph
{

  #region StepType Enum

  public enum StepType
  {
    ForwardStep = 0,
    RearwardStep = 1,
    NonStep = 2
  }

  #endregion StepType Enum
}
