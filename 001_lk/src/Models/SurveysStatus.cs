/*
 * Survey status record that links a user id and a survey id to a status string.
 */
namespace lk.Models
{
    public class SurveysStatus
    {
        public int id { get; set; }
        public string idUser { get; set; }
        public int idSurvey { get; set; }
        public string status { get; set; }
    }
}
