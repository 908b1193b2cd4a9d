/*
 * Keeps one shared NLog logger named SelraBex, reached through Instance, and writes errors to it
 * together with their exception.
 */
using System;
using NLog;

namespace SelraBex.Lib.Core
{
    public class BesLogger
    {
        public static BesLogger Instance { get; } = new BesLogger();

        private readonly Logger _logger = LogManager.GetLogger("SelraBex");

        public void Error(Exception exception, string message)
        {
            _logger.Error(exception, message);
        }
    }
}
