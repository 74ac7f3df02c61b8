/// <summary>
/// One question of QuestionData. correctAnswerID is 1 to 4 for optionA to optionD.
/// </summary>
public class Question
{
    public string questionText;
    public string optionA;
    public string optionB;
    public string optionC;
    public string optionD;
    public int correctAnswerID;
}
