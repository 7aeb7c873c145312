// Stand-in for the game's money manager: cash on hand, the online (bank) balance and the
// online transactions made.
using System.Collections.Generic;

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager
    {
        public static MoneyManager Instance { get; set; } // host: set

        public float cashBalance { get; private set; }
        public float onlineBalance { get; private set; }
        public List<(string Name, float UnitAmount, float Quantity, string Note)> Transactions { get; } = new List<(string, float, float, string)>(); // host: read

        public void ChangeCashBalance(float change, bool visualize = true, bool playSound = false) => cashBalance += change;

        public void CreateOnlineTransaction(string name, float unitAmount, float quantity, string note)
        {
            onlineBalance += unitAmount * quantity;
            Transactions.Add((name, unitAmount, quantity, note));
        }

        public void SetCash(float cash) => cashBalance = cash; // host: set cash
        public void SetOnline(float online) => onlineBalance = online; // host: set the bank balance
    }
}
