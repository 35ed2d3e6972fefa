using System;
using System.Configuration;
using System.Linq;

namespace Alvorio
{
    static class Config
    {
        /// <summary>
        /// Update servers' base URLs from appSettings "Servidores" in the app's config file,
        /// separated by ";"; each one ends in "/" so file names can be appended.
        /// </summary>
        public static readonly string[] Servidores = (ConfigurationManager.AppSettings["Servidores"] ?? "")
            .Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(delegate (string s) { s = s.Trim(); return s.EndsWith("/") ? s : s + "/"; }).ToArray();
    }
}
