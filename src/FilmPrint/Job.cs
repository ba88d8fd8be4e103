/*
 * Tracks one print job's progress. A Job starts Waiting with no copies completed, and callers set
 * its status and move the completed count up or down. Complated reports done once that count
 * reaches printNum. Error pairs an ErrCode with an ErrLevel.
 */
namespace FilmPrint
{
    public class Job
    {
        private JobStatus status;
        public readonly string jobID;
        public readonly string fileName;
        public readonly int printNum;
        internal int complatedNum;
        public Job(string id, string name, int num)
        {
            status = JobStatus.Waiting;

            jobID = id;
            fileName = name;
            printNum = num;
            complatedNum = 0;
        }
        public void SetJobStatus(JobStatus status)
        {
            this.status = status;
        }
        public JobStatus GetJobStatus()
        {
            return status;
        }
        public void IncrementCompNum()
        { 
            complatedNum++;
        }
        public void DecrementCompNum()
        {
            complatedNum--;
        }
        /// <summary>
        /// With printNum 3, the job is complete after the third IncrementCompNum; with printNum 0
        /// it is complete from the start.
        /// </summary>
        public bool Complated()
        {
            return printNum <= complatedNum;
        }
    }
    public class Error 
    {
        public ErrCode code;
        public ErrLevel level;
        public Error(ErrCode code, ErrLevel level)
        {
            this.code = code;
            this.level = level;
        }
    }
}
