namespace SelraBex.Lib.DataModel
{
    public class PeriodDto
    {
        public int Month { get; set; }
        public int Year { get; set; }

        /// <summary>
        /// Month 0 is the all-periods entry that MainWindow puts first in the list.
        /// </summary>
        public string PerStr => Month == 0 ? "Tümü" : $"{Month:00}.{Year}";
    }
}
