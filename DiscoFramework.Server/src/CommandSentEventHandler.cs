/*
 * Signature for handlers told that a command was sent, with EventArgs.
 */
using System;

namespace DiscoFramework
{
    public delegate void CommandSentEventHandler(object sender, EventArgs e);
}
