using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TestStepLib
{
   /// <summary>
   /// The files a test generated, by trial, so they can be deleted with its results.
   /// A file is a full path, or (from older files.dat versions) a name in the report files folder.
   /// </summary>
   public class TestFilesAssociation
   {
      /// <summary>
      /// one file of one trial (XML form)
      /// </summary>
      public class TrialFile
      {
         public long Trial;
         public string FileName;

         public TrialFile()
         {
         }

         public TrialFile(long trial, string fileName)
         {
            Trial = trial;
            FileName = fileName;
         }
      }

      public int TestID;

      [XmlArray("TrialFileNames"), XmlArrayItem("TrialFile")]
      public TrialFile[] SerializedTrialFiles;

      /// <summary>
      /// trial number to its files
      /// </summary>
      private Dictionary<long, List<string>> mFilesByTrial = new Dictionary<long, List<string>>();

      public TestFilesAssociation()
      {
      }

      public TestFilesAssociation(int testID)
      {
         TestID = testID;
      }

      /// <summary>
      /// Records a file generated in the test's current trial.
      /// </summary>
      public void AddFile(Test test, string pathFileName)
      {
         mAddFile(test.CurrentTrialNum, pathFileName);
      }

      /// <summary>
      /// Records a file from an older files.dat, which knew no trials (trial 0).
      /// </summary>
      public void AddFile(string fileName)
      {
         mAddFile(0, fileName);
      }

      [XmlIgnore]
      public int NumTrials
      {
         get { return mFilesByTrial.Count; }
      }

      public void DeleteAllFiles()
      {
         foreach (List<string> files in mFilesByTrial.Values)
            mDeleteFiles(files);
         mFilesByTrial.Clear();
      }

      public void DeleteFilesForTrial(long trial)
      {
         List<string> files;
         if (mFilesByTrial.TryGetValue(trial, out files))
         {
            mDeleteFiles(files);
            mFilesByTrial.Remove(trial);
         }
      }

      public void PrepareForSerialization()
      {
         List<TrialFile> trialFiles = new List<TrialFile>();
         foreach (KeyValuePair<long, List<string>> entry in mFilesByTrial)
         {
            foreach (string file in entry.Value)
               trialFiles.Add(new TrialFile(entry.Key, file));
         }
         SerializedTrialFiles = trialFiles.ToArray();
      }

      public void RestoreAfterDeserialization()
      {
         mFilesByTrial.Clear();
         if (SerializedTrialFiles == null)
            return;
         foreach (TrialFile trialFile in SerializedTrialFiles)
            mAddFile(trialFile.Trial, trialFile.FileName);
      }

      private void mAddFile(long trial, string fileName)
      {
         List<string> files;
         if (!mFilesByTrial.TryGetValue(trial, out files))
         {
            files = new List<string>();
            mFilesByTrial.Add(trial, files);
         }
         if (!files.Contains(fileName))
            files.Add(fileName);
      }

      private void mDeleteFiles(List<string> files)
      {
         foreach (string file in files)
         {
            string pathFileName = Path.Combine(Settings.GetInstance().ReportFilesDir, file);
            if (File.Exists(pathFileName))
               File.Delete(pathFileName);
         }
      }
   }
}
