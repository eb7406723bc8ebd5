/// <summary>
/// Dojo training helpers: how well a dojo trainer suits the part being trained
/// (0-4 stars) and the cleanup of a training result before it is shown.
/// </summary>
public static class TrainingHelper
{
    /// <summary>
    /// Stars of a training: one each when the trainer's part of the same type is the same part,
    /// is of the same class as the trained part, is of a higher level than the trained part,
    /// and when the trainer is of the same class as the trained axie.
    /// A trainer cannot train its own part (0 stars).
    /// </summary>
    public static int GetTrainingGrade(Axie axie, Part part, Axie trainer)
    {
        if (axie == null || part == null || trainer == null || trainer.parts == null)
        {
            return 0;
        }

        if (trainer.id != null && trainer.id.Equals(axie.id))
        {
            return 0;
        }

        Part trainerPart = null;
        foreach (Part trainerPartCandidate in trainer.parts)
        {
            if (trainerPartCandidate != null && trainerPartCandidate.type != null && trainerPartCandidate.type.Equals(part.type))
            {
                trainerPart = trainerPartCandidate;
                break;
            }
        }

        if (trainerPart == null)
        {
            return 0;
        }

        int trainingGrade = 0;
        string partId = SkillDescHelper.GetPartId(part.id, 1);
        if (partId != null && partId.Equals(SkillDescHelper.GetPartId(trainerPart.id, 1)))
        {
            trainingGrade++;
        }

        if (part.partBase != null && trainerPart.partBase != null && part.partBase.partClass == trainerPart.partBase.partClass)
        {
            trainingGrade++;
        }

        if (trainerPart.level > part.level)
        {
            trainingGrade++;
        }

        if (axie.type != null && axie.type.Equals(trainer.type, System.StringComparison.OrdinalIgnoreCase))
        {
            trainingGrade++;
        }

        return trainingGrade;
    }

    /// <summary>
    /// Bonus training exp is no longer granted or shown: clears the bonus from the
    /// training session so the result only carries the dojo's base exp reward.
    /// Safe to call more than once on the same result.
    /// </summary>
    public static void RemoveBonusExpFromTrainingResult(InitiateTrainingResponseData trainingResponseData)
    {
        if (trainingResponseData == null || trainingResponseData.trainingSession == null)
        {
            return;
        }

        trainingResponseData.trainingSession.bonusExpReward = 0;
    }
}
