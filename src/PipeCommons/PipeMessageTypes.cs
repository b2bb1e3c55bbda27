/*
 * Enumerates pipe message kinds: plain messages, commands, and exception reports.
 */
using System;
using System.Text.Json;

namespace PipeCommons {
    public enum PipeMessageTypes {
        Message,
        CancelCmd,
        ExtractCmd,
        Exception,
        DownloadMessage,
        DownloadException
    }
}
