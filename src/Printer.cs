/*
 * Wraps a ViewerControl so its print settings can be handled as one object: each property reads
 * from the viewer, and all but Name also write to it, so a Printer keeps no settings of its own.
 */
using System;
using System.Printing;

namespace JalvoRia.VBReport8.WPF
{
    public class Printer
    {
        /// <summary>
        /// The viewer is stored as given with no null check; with a null viewer, every property
        /// access throws NullReferenceException.
        /// </summary>
        public Printer(ViewerControl viewer) 
        {
            viewerControl = viewer;
        }

        private ViewerControl viewerControl;

        public Duplexing Duplexing 
        {
            get 
            {
                return viewerControl.Duplexing;
            }
            set 
            {
                viewerControl.Duplexing = value;
            }
        }

        /// <summary>
        /// No range check here: the value goes to the viewer unchanged, so this class does not
        /// reject zero or negative counts.
        /// </summary>
        public Int32 CopyCount
        {
            get 
            {
                return viewerControl.CopyCount;
            }
            set 
            {
                viewerControl.CopyCount = value;
            }
        }

        public PageResolution PageResolution
        {
            get 
            {
                return viewerControl.PageResolution;
            }
            set 
            {
                viewerControl.PageResolution = value;
            }
        }

        public InputBin InputBin 
        {
            get
            {
                return viewerControl.InputBin;
            }
            set 
            {
                viewerControl.InputBin = value;
            }
        }

        /// <summary>
        /// Maps to the viewer's PrinterName and has no setter, so the printer cannot be changed
        /// through this class.
        /// </summary>
        public String Name
        {
            get
            {
                return viewerControl.PrinterName;
            }
        }

        public Int32 JobPages 
        {
            get
            {
                return viewerControl.JobPages;
            }
            set
            {
                viewerControl.JobPages = value;
            }
        }
    }
}
