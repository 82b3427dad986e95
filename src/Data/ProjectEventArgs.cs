/*
 * Activation event arguments that also carry a project action and a text parameter.
 */
using Caliburn.Micro;
using System;

namespace HOPE5000.Data
{
    public class ProjectEventArgs : ActivationEventArgs
    {
        public ProjectAction Action { get; set; }

        public string Parameter { get; set; }
    }
}
