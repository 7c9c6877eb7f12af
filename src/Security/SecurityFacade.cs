/*
 * Looks up a user by code and answers two login questions. The first is whether a code and
 * password match a stored user who belongs to at least one user group. The second is whether any
 * of the user's groups is linked to a given resource. UserFacade reads the user through a
 * FacadeHelper over the data provider it is given. SecurityFacade builds a new UserFacade on each
 * LoginCheck call and runs its count queries directly on its own provider.
 */
using System;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.BaseSetting;

namespace SydaDor.eMES.Security
{
    public class UserFacade
    {
        private readonly FacadeHelper _helper;

        public UserFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        public object GetUser(string userCode)
        {
            return _helper.GetObject(typeof(User), "usercode = :usercode", userCode);
        }
    }

    public class SecurityFacade
    {
        private readonly IDomainDataProvider _domainDataProvider;

        public SecurityFacade(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        /// <summary>
        /// The user, when the password is the stored one and the user is in a user group; else it
        /// throws $Error_Password_Not_Match or $Error_User_Not_Belong_To_Any_User_Group.
        /// </summary>
        public object LoginCheck(string userCode, string password)
        {
            User user = new UserFacade(_domainDataProvider).GetUser(userCode) as User;
            // An unknown code and a wrong password raise the same error, so a caller cannot tell
            // them apart; string != is an ordinal, case-sensitive comparison.
            if (user == null || user.UserPassword != password)
            {
                throw new Exception("$Error_Password_Not_Match");
            }
            // The group test runs only after the password matched, so a user with a wrong password
            // and no group gets the password error.
            if (_domainDataProvider.GetCount(new SQLCondition("select count(*) from tblusergroup2user where usercode = :usercode", userCode)) == 0)
            {
                throw new Exception("$Error_User_Not_Belong_To_Any_User_Group");
            }
            return user;
        }

        /// <summary>
        /// True when one of the user's groups holds the resource.
        /// </summary>
        public bool CheckResourceRight(string userCode, string resourceCode)
        {
            // The join gives one row per matching pair of group and resource, so a resource held
            // by two of the user's groups counts 2 and still gives true.
            return _domainDataProvider.GetCount(new SQLCondition(
                "select count(*) from tblusergroup2user u, tblusergroup2res r where u.usergroupcode = r.usergroupcode and u.usercode = :usercode and r.rescode = :rescode",
                userCode, resourceCode)) > 0;
        }
    }
}
