using System.Collections.Generic;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Helpers
{
    // The exercises of one body part (or of a group the page names), for a BodyPartSection.
    public class BodyPartModel
    {
        // The body part's id (see AppThemeConstants.GetBodyPartName); 0 for a named group.
        public int Id { get; set; }

        public string Label { get; set; }

        public List<ExerciceModel> Exercices { get; } = new List<ExerciceModel>();
    }
}
