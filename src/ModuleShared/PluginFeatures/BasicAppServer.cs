/**
 * WARNING: PLUGIN AUTHORS SHOULD NOT MODIFY THIS FILE
 **/

using System;
using System.Collections.Generic;

namespace ModuleShared.PluginFeatures
{
    /// <summary>
    /// Subclasses must supply ApplicationName, ModuleName, MaxUsers, StartupExecutable and
    /// StartupFlags. The constructor passes null to AppServerBase.
    /// </summary>
    abstract class BasicAppServer : AppServerBase, IApplicationWrapper, IHasReadableConsole, IHasWriteableConsole, IHasSimpleUserList
    {
        protected BasicAppServer() : base(null)
        {
        }

        public abstract string ApplicationName { get; }

        /// <summary>
        /// An auto-property, so it stays null until something assigns it; the same holds for Users.
        /// </summary>
        public string BaseDirectory { get; set; }

        public List<SimpleUser> Users { get; set; }

        public event EventHandler<UserEventArgs> UserJoins;
        public event EventHandler<UserEventArgs> UserLeaves;

        public void Kill()
        {
            throw new NotImplementedException();
        }

        public void Restart()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws NotSupportedException instead of returning an ActionResult, so callers must be
        /// ready for an exception here.
        /// </summary>
        public ActionResult Sleep()
        {
            throw new NotSupportedException();
        }

        public ActionResult Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public abstract string ModuleName { get; }

        public abstract int MaxUsers { get; }

        public RunningTask Update()
        {
            throw new NotImplementedException();
        }

        public void WriteLine(string message)
        {
            throw new NotImplementedException();
        }

        public abstract string StartupExecutable { get; }
        public abstract string StartupFlags { get; }
    }
}
