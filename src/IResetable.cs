/*
 * Contract for scripts with one parameterless ResetScript call.
 */
using UnityEngine;

public interface IResetable
{
    void ResetScript();
}
