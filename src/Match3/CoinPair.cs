/*
 * Holds two coin references as a small value type, set by its constructor.
 */
using UnityEngine;

namespace Match3 {
    public struct CoinPair {
        public Coin a;
        public Coin b;
        
        public CoinPair(Coin _a, Coin _b) {
            a = _a;
            b = _b;
        }
    }
}
