/*
 * Gives a bootstrap phase a settable Finished action, one delegate slot that callers assign.
 */
using System;

public interface IBootstrapPhaseFinished
{
    Action Finished { get; set; }

}
