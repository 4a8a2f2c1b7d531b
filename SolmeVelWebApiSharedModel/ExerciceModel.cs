namespace SolmeVelWebApiSharedModel
{
    /// <summary>An exercise, system or user-made.</summary>
    public class ExerciceModel
    {
        public long Id { get; set; }

        public string Label { get; set; }

        /// <summary>Body part id: 1 cardio, 2 shoulders, 3 chest, 4 back, 5 biceps, 6 triceps, 7 abs, 8 legs, 9 calves, 10 neck, 11 forearm.</summary>
        public long? BodyPartId { get; set; }

        public string VideoUrl { get; set; }

        public bool IsSystemExercise { get; set; }

        public bool IsBodyweight { get; set; }

        public bool IsEasy { get; set; }

        public bool IsMedium { get; set; }

        public bool IsUnilateral { get; set; }

        public bool IsTimeBased { get; set; }

        public bool IsPlate { get; set; }

        public bool IsNormalSets { get; set; }

        public bool IsNextExercise { get; set; }

        public bool IsSwapTarget { get; set; }

        public bool IsFinished { get; set; }

        public long? WorkoutGroupId { get; set; }

        public int? RepsMinValue { get; set; }

        public int? RepsMaxValue { get; set; }

        /// <summary>Rest time in seconds set for this exercise in a workout, if any.</summary>
        public int? Timer { get; set; }
    }
}
