<%@ Control Language="C#" %><div class="about">custom about page</div>
