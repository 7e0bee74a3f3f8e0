/*
 * Declares an empty class deriving from TSBDisposableBase; it adds no members.
 */
using SBUtils;

namespace SBCustomCrypto {

    public class TElCustomCrypto : TSBDisposableBase {

    }
}
