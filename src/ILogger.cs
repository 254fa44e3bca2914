/*
 * Contract for writing error, informational and warning messages.
 */
using System;

namespace LogManager;

public interface ILogger
{
    void Error(Exception ex, string message);

    void Error(string message);

    void Info(string message);

    void Warning(string message);
}
