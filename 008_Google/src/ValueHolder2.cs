/// <summary>
/// Holds four separate string values, each with its own getter and setter and no checks. All four
/// start as null, and nothing ties them together, so any subset may be set in any order.
/// </summary>
internal sealed class ValueHolder2 {
    private string firstText;
    private string secondText;
    private string thirdText;
    private string fourthText;

    public ValueHolder2() {
    }

    public string GetFirstText() {
        return firstText;
    }

    public void SetFirstText(string value) {
        firstText = value;
    }

    public string GetSecondText() {
        return secondText;
    }

    public void SetSecondText(string value) {
        secondText = value;
    }

    public string GetThirdText() {
        return thirdText;
    }

    public void SetThirdText(string value) {
        thirdText = value;
    }

    public string GetFourthText() {
        return fourthText;
    }

    public void SetFourthText(string value) {
        fourthText = value;
    }
}
