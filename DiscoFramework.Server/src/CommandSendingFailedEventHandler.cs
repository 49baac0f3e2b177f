/*
 * Signature for handlers told that sending a command failed, with EventArgs.
 */
using System;

namespace DiscoFramework
{
    public delegate void CommandSendingFailedEventHandler(object sender, EventArgs e);
}
