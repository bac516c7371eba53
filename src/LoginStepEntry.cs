    /// <summary>
    /// Times one named step: the constructor stamps the start, and FinalizeStep stamps the finish,
    /// computes the duration and marks success, so a step that is never finalized stays
    /// unsuccessful. The field name drops spaces, so "Load Profile" becomes "LoadProfile".
    /// </summary>
    public class LoginStepEntry
    {
        public string stepName;
        public bool successful;
        public long startedAt;
        public long finishedAt;
        public long duration;

        public LoginStepEntry(string name)
        {
            successful = false;
            stepName = name;
            startedAt = Utils.Timestamp(System.DateTime.Now);
        }

        public void FinalizeStep()
        {
            finishedAt = Utils.Timestamp(System.DateTime.Now);
            duration = finishedAt - startedAt;
            successful = true;
        }

        public string GetFieldNameForKibana()
        {
            return stepName.Replace(" ", string.Empty);
        }
    }
