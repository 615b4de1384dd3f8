/*
 * Opens a FIT file and reads its file_id message to get the creation time and file type. The
 * decoder hands each decoded message to a MesgBroadcaster, which forwards file_id messages to
 * OnFileIdMesg, and that handler fills the two public properties. If the file fails the FIT check,
 * fails the integrity check or throws a FitException, a warning is logged and both properties stay
 * null.
 */
using System;
using System.IO;
using ProtoBuf;

using Dynastream.Fit;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// Wrapper for helper functions around file_id.
    /// </summary>
    public class FitFileIdParser
    {
        /// <summary>
        /// Sets the file start time
        /// </summary>
        public string StartTime { get; private set; }

        /// <summary>
        /// Setst he file type
        /// </summary>
        public Dynastream.Fit.File? FileType { get; private set; }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="path">path to fit file</param>
        public FitFileIdParser(string path)
        {
            // Checks path before any file access.
            GAssert.ArgumentIsNotNull(() => path, "path");

            // Opened read-only; a missing file throws from here.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                ParseFitFile(fileStream);
            }
        }

        #region Implementation

        /// <summary>
        /// The handlers must be wired before Read, or no message reaches OnFileIdMesg.
        /// </summary>
        private void ParseFitFile(Stream fitSource)
        {
            Decode decoder = new Decode();
            MesgBroadcaster mesgBroadcaster = new MesgBroadcaster();

            decoder.MesgEvent += new MesgEventHandler(mesgBroadcaster.OnMesg);
            decoder.MesgDefinitionEvent += new MesgDefinitionEventHandler(mesgBroadcaster.OnMesgDefinition);
            mesgBroadcaster.FileIdMesgEvent += new MesgEventHandler(OnFileIdMesg);

            try
            {
                // &= keeps isValid false if either check fails, so a file passing IsFIT but
                // failing CheckIntegrity is never read.
                bool isValid = decoder.IsFIT(fitSource);
                isValid &= decoder.CheckIntegrity(fitSource);

                if (isValid) 
                    decoder.Read(fitSource);
                else
                    GLog.Warning("FIT File Integrity Check Failed");
            }
            catch (FitException e)
            {
                // Only FitException is caught here; stream or IO errors reach the caller.
                GLog.Warning("ActivityFitParser failed to parse fit file.");
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// If a file holds more than one file_id message, the last one read sets the properties.
        /// </summary>
        private void OnFileIdMesg(object sender, MesgEventArgs e)
        {
            FileIdMesg id = (FileIdMesg)e.mesg;
            
            Dynastream.Fit.DateTime startTime = id.GetTimeCreated();
            // Stores the numeric timestamp as text, not a formatted date.
            StartTime = startTime.GetTimeStamp().ToString();
            FileType = id.GetType();
        }

        #endregion
    }
}
