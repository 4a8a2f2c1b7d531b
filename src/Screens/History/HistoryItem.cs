using System;

namespace SolmeVel.Screens.History
{
    // The kinds of rows of the logs list: a logged workout (its date), an exercise of it, a set.
    public enum HistoryItemType
    {
        DateType,
        ExerciseType,
        SetType,
        StatisticType
    }

    // A row of the logs list (the Me tab): a logged workout, one of its exercises or one of their
    // sets. The rows of a workout carry its id; the exercise and set rows the exercise's id too.
    public class HistoryItem
    {
        public HistoryItemType ItemType { get; set; }

        public long? WorkoutLogId { get; set; }

        public long? ExerciseId { get; set; }

        // The set's WorkoutLogSerieModel, for a set row.
        public object Model { get; set; }

        public DateTime DateHr { get; set; }

        public string ExerciseName { get; set; }

        public int Reps { get; set; }

        // The set's weight in the user's unit, e.g. "60 kg".
        public string Weight { get; set; }
    }
}
