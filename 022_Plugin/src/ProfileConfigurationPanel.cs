/*
 * Base for a plug-in's Windows Forms control for editing profile settings. Subclasses must
 * implement Save and may override SetPanelEnable.
 */
namespace Plugin
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public abstract class ProfileConfigurationPanel : UserControl
    {
        /// <summary>
        /// Backing delegate for the event below; its Synchronized accessors lock the panel while a
        /// handler is added or removed.
        /// </summary>
        private EventHandler _ConfigurationSaved;

        protected ProfileConfigurationPanel()
        {
        }

        private event EventHandler ConfigurationSaved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._ConfigurationSaved = (EventHandler) Delegate.Combine(this._ConfigurationSaved, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._ConfigurationSaved = (EventHandler) Delegate.Remove(this._ConfigurationSaved, value);
            }
        }

        /// <summary>
        /// Each subclass decides what Save writes and what its true or false result means.
        /// </summary>
        public abstract bool Save();

        /// <summary>
        /// Turns the panel's controls on or off; a panel that has nothing to turn off keeps this.
        /// </summary>
        public virtual void SetPanelEnable(bool panelEnable)
        {
        }
    }
}
