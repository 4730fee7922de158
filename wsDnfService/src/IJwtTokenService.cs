/*
 * Holds a token state object that can be read, replaced and checked for expiry.
 */
using Common.Data;

namespace wsDnfService
{
	public interface IJwtTokenService
	{
		JwtTokenMetadata GetState();
		bool IsExpired();
		void SetState(JwtTokenMetadata metadata);
	}
}
