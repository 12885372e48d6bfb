/*
 * Receives executed commands and reports the GameObject it listens on.
 */
using UnityEngine;

namespace ElveNo
{
    public interface ICommandListener
    {
        void CommandExecuted(ACommand cmd);
        GameObject GetListenTarget();
    }
}
