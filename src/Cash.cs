using Il2CppScheduleOne.Money;

namespace OpenForBusinessMod;

/// <summary>
/// The player's money, through the game's money manager: cash on hand, and the online (bank)
/// balance with its transactions. A negative amount takes money, a positive one gives it.
/// </summary>
internal static class Cash
{
    public static float Balance() => MoneyManager.Instance.cashBalance;

    public static float Online() => MoneyManager.Instance.onlineBalance;

    public static void Change(float amount, bool visualize = true, bool playSound = true)
        => MoneyManager.Instance.ChangeCashBalance(amount, visualize, playSound);

    public static void Online(string name, float amount, float quantity, string note)
        => MoneyManager.Instance.CreateOnlineTransaction(name, amount, quantity, note);
}
